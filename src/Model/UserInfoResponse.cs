/*
 * User lookup reply, where a null Applications list makes GetUserInstancesAppstream return
 * nothing.
 */
using System.Collections.Generic;

namespace Solutions.Launcher.Core.Model
{
    public class UserInfoResponse
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public List<string> Applications { get; set; }
    }
}
