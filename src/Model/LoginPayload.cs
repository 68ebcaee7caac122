/*
 * Login request body whose lowercase property names become the JSON keys, and Login sends the
 * password as a one-element list.
 */
using System.Collections.Generic;

namespace Solutions.Launcher.Core.Model
{
    class LoginPayload
    {
        public string username { get; set; }
        public List<string> password { get; set; }
        public string origin { get; set; }
        public string passcode { get; set; }
    }
}
