using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace DORDEBEX_Core
{
    public static class App
    {
        public static IHttpContextAccessor HttpContextAccessor { get; set; }

        /// <summary>
        /// The signed-in user of the current request. This program has no sign-in, so a request
        /// carries no user id and UserId is 0 (automatic work).
        /// </summary>
        public static UserInfo User => new UserInfo(HttpContextAccessor?.HttpContext?.User);
    }

    public class UserInfo
    {
        public UserInfo(ClaimsPrincipal principal)
        {
            int.TryParse(principal?.FindFirst(ClaimTypes.NameIdentifier)?.Value, out var userId);
            UserId = userId;
        }

        public int UserId { get; }
    }
}
