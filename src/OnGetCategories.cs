/*
 * Declares a callback signature that receives a list of category objects.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace PELSAVEL.TopCoins
{
    public delegate void OnGetCategories(List<category> c);
}
