/*
 * Opens the default browser at the registration URL stored in the registry.
 */
using SyriRelControls;

namespace RSRegister
{
    class Program
    {
        static void Main(string[] args)
        {            
            LocalHelper.OpenRegistrationPage();
        }
    }
}
