// Stand-in for Xionix.Activation, the vendor's activation library that asks its licence server
// whether a serial key may activate this copy. The server can't be had, so this stand-in always
// refuses: every key is answered with SerialKeyInvalid. Only the members the project calls.
using System;

namespace Xionix.Activation
{
    public delegate void ActivationResponseEventHandler(ActivationResponseEventArgs args);

    public class ActivationResponseEventArgs : EventArgs
    {
        public ActivationResponseEventArgs(string serialKey, bool silentMode)
        {
            SerialKey = serialKey;
            SilentMode = silentMode;
        }

        public string SerialKey { get; private set; }
        public bool SilentMode { get; private set; }
        public DateTime Expires { get; private set; }
    }

    public static class ActivationService
    {
        public enum Product
        {
            SyriRel = 0
        }
    }

    public class ActivationContext
    {
        private static readonly ActivationContext current = new ActivationContext();

        public static ActivationContext Current
        {
            get { return current; }
        }

        public event ActivationResponseEventHandler NumberOfActivationsExceeded;
        public event ActivationResponseEventHandler SerialKeyBlocked;
        public event ActivationResponseEventHandler SerialKeyExistAndDeactivationJustOccured;
        public event ActivationResponseEventHandler SerialKeyExpired;
        public event ActivationResponseEventHandler SerialKeyInvalid;
        public event ActivationResponseEventHandler SerialKeyNearExpiration;
        public event ActivationResponseEventHandler SerialKeyValid;
        public event ActivationResponseEventHandler SerialKeyValidAndActivationJustOccured;

        public void ActivateInstance(ActivationService.Product product, string serialKey, string applicationPath, bool silentMode)
        {
            ActivationResponseEventHandler handler = SerialKeyInvalid;
            if (handler != null)
            {
                handler(new ActivationResponseEventArgs(serialKey, silentMode));
            }
        }
    }
}
