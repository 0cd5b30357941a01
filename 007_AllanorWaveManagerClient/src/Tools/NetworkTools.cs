using System.Net;

namespace Allanor.WaveManager.Client.Tools
{
    /// <summary>
    /// Helpers for producing runs of consecutive addresses from a starting address.
    /// </summary>
    public static class NetworkTools
    {
        /// <summary>
        /// Returns number addresses, the first being startAddress itself; a negative number makes
        /// the array allocation throw.
        /// </summary>
        public static IPAddress[] GenerateIPAddresses(IPAddress startAddress, int number, int increment)
        {
            // Each entry gets its own IPAddress built from the current bytes, so later increments
            // of addressBytes do not alter earlier entries.
            var addresses = new IPAddress[number];
            // Convert IP address to a byte array
            byte[] addressBytes = startAddress.GetAddressBytes();

            for (int i = 0; i < number; i++)
            {
                // Convert incremented bytes back to IPAddress
                addresses[i] = new IPAddress(addressBytes);
                // Increment the address
                IncrementIPAddress(addressBytes, increment);
            }

            return addresses;
        }

        /// <summary>
        /// Adds increment to the address bytes in place, carrying from the last byte toward the
        /// first and working in base 255 rather than 256.
        /// </summary>
        public static void IncrementIPAddress(byte[] addressBytes, int increment)
        {
            // Iterate from the last byte
            for (int i = addressBytes.Length - 1; i >= 0; i--)
            {
                int newVal = addressBytes[i] + increment;
                // Example: byte 250 plus 10 gives 260, stored as 260 % 255 = 5, with a carry of
                // 260 / 255 = 1 into the previous byte.
                addressBytes[i] = (byte)(newVal % 255);

                // If no carry, end loop
                if (newVal < 255)
                {
                    // A carry out of the first byte is dropped, so the address wraps around
                    // instead of growing.
                    break;
                }

                // Process carry to the next byte
                increment = newVal / 255;
            }

            // Handle case where last byte incremented to 0 (carry)
            if (addressBytes[addressBytes.Length - 1] == 0)
            {
                // A last byte of 0 is never kept: the address is advanced again using the last
                // carry value.
                IncrementIPAddress(addressBytes, increment);
            }
        }
    }
}
