/*
 * An Entry subclass that adds no behavior; its constructor is empty.
 */
using Xamarin.Forms;

namespace DebtCollectionApp.CustomRenderers
{
    public class CustomEntry : Entry
    {
        public CustomEntry()
        {
        }
    }
}
