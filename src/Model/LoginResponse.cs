/*
 * Login reply read from the response body whatever its status, so an error reply can still fill
 * message and messageCode. When the request throws, Login returns a new instance with every field
 * at its default.
 */
using System;
using System.Collections.Generic;

namespace Solutions.Launcher.Core.Model
{
    public class LoginResponse
    {
        public string totpSecret { get; set; }
        public DateTime created { get; set; }
        public DateTime expired { get; set; }
        public string tokenCode { get; set; }
        public string logonExpired { get; set; }
        public List<string> roles { get; set; }
        public List<string> modules { get; set; }
        public List<string> functionalities { get; set; }
        public string message { get; set; }
        public int messageCode { get; set; }
    }
}
