/*
 * Declares a callback signature that receives a category identifier as a string.
 */
using System.Windows.Forms;

namespace PELSAVEL.TopCoins
{
    public delegate void OnUnchecked(string categoryId);
}
