/*
 * Declares a callback signature that receives a category name and a product list.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELSAVEL.TopCoins
{
    public delegate void OnGetData(string categoryName, List<product> pro);
}
