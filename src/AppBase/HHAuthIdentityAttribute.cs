using Microsoft.AspNetCore.Authorization;

namespace Ralrolix.AppBase.Filters
{
    /// <summary>
    /// 登录验证: only a signed-in identity passes; any other caller gets 401.
    /// </summary>
    public class HHAuthIdentityAttribute : AuthorizeAttribute
    {
    }
}
