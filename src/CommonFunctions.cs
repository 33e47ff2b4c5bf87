/*
 * Returns true when the given root thumbprint exactly equals (case-sensitively) one of two
 * hard-coded thumbprints, and false otherwise, including for an empty string. A null argument
 * throws when Equals is called on it.
 */
using System;
using System.Collections.Generic;

namespace GarvoLin
{
    public static class CommonFunctions
    {
        public static bool CheckRootCertificate(string ThumbprintRootCertificate)
        {
            List<String> list = new List<String> { "0A3DD8CA328950226D3B7FBF476F8D3816210857", "63D01C855A2EFA83CC85E6A9E062AE6595A958E3" };
            foreach (string thumbprint in list)
            {
                if (ThumbprintRootCertificate.Equals(thumbprint))
                    return true;
            }
            return false;
        }
    }
}
