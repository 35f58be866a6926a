/*
 * Declares a callback signature that takes no arguments and returns nothing.
 */
using System.Windows.Forms;

namespace PELSAVEL.TopCoins
{
    public delegate void OnGetTmallProducts();
}
