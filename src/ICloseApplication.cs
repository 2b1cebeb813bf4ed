/*
 * Declares one parameterless closeApplication operation for implementers to supply.
 */
using Xamarin.Forms;

namespace ZipaTenant
{
    public interface ICloseApplication
    {
        void closeApplication();
    }


}
