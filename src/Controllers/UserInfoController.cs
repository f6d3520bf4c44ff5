/*
 * Builds the profile of the signed-in user for a single GET endpoint. It first resolves the user
 * id and the person id by matching the identity name against the user and person tables, then
 * assembles a LoginUserDto from roles, an admin check, skin, last login time, avatar, function
 * codes and menus. Every helper opens and disposes its own SqlSugarContext, so the steps share no
 * connection or transaction. Admins receive every function code and every menu row. Other users
 * receive only what their roles reach, plus up to three ancestor menus per granted menu and the
 * menus that need no authority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrolix.AppBase.Dtos.ResDtos;
using Ralrolix.AppBase.Filters;
using HH.Project.Utils;
using HH.Project.Utils.Log;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using HH.Project.Data;
using SqlSugar;
using Microsoft.Extensions.Configuration;
using System.Security.Claims;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;

namespace Ralrolix.Start.Controllers
{
    /// <summary>
    /// 获取当前登录用户信息
    /// </summary>
    [Route("api/UserInfo")]
    [ApiController]
    [HHAuthIdentity]
    public class UserInfoController : ControllerBase
    {
        #region +钉钉获取当前登录人+public decimal GetIdPerson()

        /// <summary>
        /// 获取当前登录人IdPerson
        /// </summary>
        /// <returns></returns>
        public decimal GetIdPerson()
        {
            // Each call creates its own context, and the using block disposes it when the id is
            // returned.
            SqlSugarContext db = new SqlSugarContext();
            using (var dbContext = db.DbContext)
            {
                // This writes an "OP" log entry on every call, and one request calls this method
                // twice: once from the endpoint and once inside GetLoginUserInfo.
                LogHelper.WriteLog($"获取当前登录人IdPerson", "OP");
                // The identity name is the only key tying the login to the data; here it is
                // compared with the person's PsnNum.
                var dingtalkUserId = User.Identity.Name;
                // Only the Id column is selected, and if several persons share the number, the
                // first row returned wins.
                var idPerson = dbContext.Queryable<OR_Person>().Where(x => x.PsnNum == dingtalkUserId).Select(x => x.Id).First();
                return idPerson;
            }
        }

        #endregion
        #region +获取当前登录用户IdUser+public decimal GetIdUser()

        /// <summary>
        /// 获取当前登录用户IdUser
        /// </summary>
        /// <returns></returns>
        public decimal GetIdUser()
        {
            SqlSugarContext db = new SqlSugarContext();
            using (var dbContext = db.DbContext)
            {
                // The same identity name is compared with AC_SysUsers.UserName here, not with
                // PsnNum, so the two lookups rely on different columns holding the same value.
                var dingtalkUserId = User.Identity.Name;
                var idUser = dbContext.Queryable<AC_SysUsers>().Where(x => x.UserName == dingtalkUserId).Select(x => x.Id).First();
                return idUser;
            }
        }
        #endregion
        #region +获取用户信息+public LoginUserDto GetLoginUserInfo(decimal IdUser, decimal IdPerson)

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <returns></returns>
        public LoginUserDto GetLoginUserInfo(decimal IdUser, decimal IdPerson)
        {
            SqlSugarContext db = new SqlSugarContext();
            using (var dbContext = db.DbContext)
            {

                // The person row is loaded by the IdPerson argument, and its HeadUrl becomes the
                // avatar further down.
                OR_Person OR_Person = GetPersonInfo(IdPerson);
                var resData = new LoginUserDto();
                resData.Id = IdUser;
                // Roles must be materialized before the admin check, because GetUserIsAdmin
                // receives these role codes rather than the user id.
                resData.Roles = GetUserRoles(IdUser).ToArray();
                resData.IsAdmin = GetUserIsAdmin(resData.Roles);
                // This resolves to the private GetUserInfo(decimal) overload, not the
                // parameterless endpoint, because an argument is passed.
                var UserInfo = GetUserInfo(resData.Id);
                // The avatar is taken from the person's HeadUrl, so the Avatar column fetched in
                // GetUserInfo is not used here.
                resData.Avatar = OR_Person.HeadUrl;
                resData.SkinCode = UserInfo.SkinCode;
                resData.LastLoginTime = UserInfo.LastLoginTime;
                // The admin flag alone decides between the unfiltered lists and the role-filtered
                // lists.
                if (resData.IsAdmin)
                {
                    resData.AuthFuns = GetFullAuths().ToArray();
                    resData.Menus = GetFullMenus().ToArray();
                    // In both branches AuthMenus is just the Code of each menu in Menus, so the
                    // two arrays always line up.
                    resData.AuthMenus = resData.Menus.Select(s => s.Code).ToArray();
                }
                else
                {
                    resData.AuthFuns = GetAuthFunsByUserId(resData.Id).ToArray();
                    resData.Menus = GetMenuByUserId(resData.Id).ToArray();
                    resData.AuthMenus = resData.Menus.Select(s => s.Code).ToArray();
                }

                // This resolves the person again from the identity through GetIdPerson(), instead
                // of using the IdPerson argument, and then reads that person's Name.
                string userName = dbContext.Queryable<OR_Person>().First(f => f.Id == GetIdPerson()).Name;
                resData.userName = userName;
                return resData;
            }
        }

        #endregion
        #region +当前用户角色-private IEnumerable<string> GetUserRoles(decimal id)

        /// <summary>
        /// 当前用户角色
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private IEnumerable<string> GetUserRoles(decimal id)
        {
            SqlSugarContext db = new SqlSugarContext();
            using (var dbContext = db.DbContext)
            {
                // Two round trips are made: role ids come from the link table, then the Contains
                // becomes an IN filter that returns the role codes.
                var idRoles = dbContext.Queryable<REF_User_Roles>().Where(w => w.IdSysUsers == id).Select(s => s.IdSysRoles).ToList();
                var res = dbContext.Queryable<AC_SysRoles>().Where(w => idRoles.Contains(w.Id)).Select(s => s.Code).ToList();
                return res;
            }
        }

        #endregion
        #region +当前用户是否为管理员-private bool GetUserIsAdmin(IEnumerable<string> RoleCodes)

        /// <summary>
        /// 当前用户是否为管理员
        /// </summary>
        /// <param name="RoleCodes"></param>
        /// <returns></returns>
        private bool GetUserIsAdmin(IEnumerable<string> RoleCodes)
        {
            SqlSugarContext db = new SqlSugarContext();
            using (var dbContext = db.DbContext)
            {
                // A user counts as admin when any of their role codes matches a role whose RFlags
                // equals 7; with no role codes nothing can match, so the result is false.
                var adminRole = dbContext.Queryable<AC_SysRoles>().First(f => RoleCodes.Contains(f.Code) && f.RFlags == 7);
                return adminRole != null;
            }
        }

        #endregion
        #region +当前用户信息-private UserInfoDto GetUserInfo(decimal id)

        /// <summary>
        /// 当前用户信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private UserInfoDto GetUserInfo(decimal id)
        {
            SqlSugarContext db = new SqlSugarContext();
            using (var dbContext = db.DbContext)
            {
                // The raw SQL aliases its columns to UserInfoDto property names, and the id is
                // bound through the @id parameter. The LEFT JOINs still yield a row, with null
                // skin, login time or avatar, when the related rows are absent. If several login
                // rows exist, First keeps one of them.
                var res = dbContext.SqlQueryable<UserInfoDto>($"SELECT" +
                $"      ss.Code SkinCode , " +
                $"      per.HeadUrl Avatar , " +
                $"      sul.LastLoginTime LastLoginTime " +
                $" FROM " +
                $"  AC_SysUsers su " +
                $" LEFT JOIN   " +
                $"    BA_SysSkin ss" +
                $"   ON ss.Id = su.IdSysSkin" +
                $" LEFT JOIN   " +
                $"    AC_SysUserLogin sul" +
                $"   ON sul.IdSysUsers = su.Id" +
                $" LEFT JOIN   " +
                $"    OR_Person per" +
                $"   ON per.LoginName = su.UserName" +
                $"   WHERE   " +
                $"      su.Id = @id").AddParameters(new { id }).First();
                return res;
            }
        }
        #endregion
        #region +人员信息-private OR_Person GetPersonInfo(decimal id)

        /// <summary>
        /// 人员信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private OR_Person GetPersonInfo(decimal id)
        {
            SqlSugarContext db = new SqlSugarContext();
            using (var dbContext = db.DbContext)
            {
                // The person is looked up by primary Id and returned as the full entity.
                var res = dbContext.Queryable<OR_Person>().First(f => f.Id == id);
                return res;
            }
        }
        #endregion
        #region +获取系统所有功能权限-IEnumerable<string> GetFullAuths()

        /// <summary>
        /// 获取系统所有功能权限
        /// </summary>
        /// <returns></returns>
        private IEnumerable<string> GetFullAuths()
        {
            SqlSugarContext db = new SqlSugarContext();
            using (var dbContext = db.DbContext)
            {
                // Every InIdCode in the function table is returned, with no role filter; this is
                // the admin list.
                var res = dbContext.Queryable<BA_FunctionAuth>().Select(s => s.InIdCode).ToList();
                return res;
            }
        }

        #endregion
        #region +获取所有菜单-private IEnumerable<MenuDto> GetFullMenus()

        /// <summary>
        /// 获取所有菜单
        /// </summary>
        /// <returns></returns>
        private IEnumerable<MenuDto> GetFullMenus()
        {
            SqlSugarContext db = new SqlSugarContext();
            using (var dbContext = db.DbContext)
            {
                // Column aliases map CodeParent to PCode and Url to Path. The bracketed names are
                // quoted identifiers. IconType is read from the table here, whereas the
                // role-filtered path always sets IconFont.
                var res = dbContext.SqlQueryable<MenuDto>($"SELECT " +
            $"  Code , " +
            $"  IsVisibled , " +
            $"  CodeParent PCode,  " +
            $"  [Url] Path, " +
            $"  Icon ,   " +
            $"  IconType ,   " +
            $"  [Name] ,   " +
            $"  [Order] ,   " +
            $"  MenuType   " +
            $" FROM   " +
            $"  BA_SysMenu   ").ToList();
                return res;
            }
        }

        #endregion
        #region +获取角色功能-private IEnumerable<string> GetAuthFunsByUserId(decimal id)

        /// <summary>
        /// 获取角色功能
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private IEnumerable<string> GetAuthFunsByUserId(decimal id)
        {
            SqlSugarContext db = new SqlSugarContext();
            using (var dbContext = db.DbContext)
            {
                // The chain runs from user to roles, from roles to role-command links, and from
                // links to function rows. Each matching function row appears once even if several
                // roles grant it.
                var idRoleList = dbContext.Queryable<REF_User_Roles>().Where(w => w.IdSysUsers == id).Select(s => s.IdSysRoles).ToList();
                var idAuthList = dbContext.Queryable<AUTH_Role_Command>().Where(w => idRoleList.Contains(w.IdSysRoles)).Select(s => s.IdFunctionAuth).ToList();
                var res = dbContext.Queryable<BA_FunctionAuth>().Where(w => idAuthList.Contains(w.Id)).Select(s => s.InIdCode).ToList();
                return res;
            }
        }

        #endregion
        #region +获取菜单-private IEnumerable<MenuDto> GetMenuByUserId(decimal userId)

        /// <summary>
        /// 获取菜单
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        private IEnumerable<MenuDto> GetMenuByUserId(decimal userId)
        {
            SqlSugarContext db = new SqlSugarContext();
            using (var dbContext = db.DbContext)
            {
                var idRoleList = dbContext.Queryable<REF_User_Roles>().Where(w => w.IdSysUsers == userId).Select(s => s.IdSysRoles).ToList();
                var idAuthList = dbContext.Queryable<AUTH_Role_Command>().Where(w => idRoleList.Contains(w.IdSysRoles)).Select(s => s.IdFunctionAuth).ToList();
                // The MenuCode of each granted function is the starting point for the menu tree.
                var authMenuList = dbContext.Queryable<BA_FunctionAuth>().Where(w => idAuthList.Contains(w.Id)).Select(s => s.MenuCode).ToList();
                // The whole menu table is loaded into memory so that the parent walk below needs
                // no further queries.
                var menuList = dbContext.Queryable<BA_SysMenu>().ToList();
                List<string> allMenuCodeList = new List<string>();
                if (authMenuList.Count() > 0)
                {
                    // The loop walks at most three ancestors above each granted code. For example,
                    // granted "C" with parent "B", whose parent is "A", whose parent is empty,
                    // adds C, B and A. A fourth ancestor above that would not be added.
                    foreach (var item in authMenuList)
                    {
                        allMenuCodeList.Add(item);
                        // An unknown code or a null parent collapses to "", which stops the walk
                        // at that level.
                        string parentMenu2 = menuList.FirstOrDefault(f => f.Code == item)?.CodeParent ?? "";
                        if (parentMenu2 != "")
                        {
                            allMenuCodeList.Add(parentMenu2);
                            var parentMenu3 = menuList.FirstOrDefault(f => f.Code == parentMenu2)?.CodeParent ?? "";
                            if (parentMenu3 != "")
                            {
                                allMenuCodeList.Add(parentMenu3);
                                var parentMenu4 = menuList.FirstOrDefault(f => f.Code == parentMenu3)?.CodeParent ?? "";
                                if (parentMenu4 != "")
                                {
                                    allMenuCodeList.Add(parentMenu4);
                                }
                            }
                        }
                    }
                }
                // Leaf menus with IsAuthority false are granted to everyone regardless of role.
                // Their parents are not walked, so only the leaf codes themselves are added.
                var noAuthMenu = dbContext.Queryable<BA_SysMenu>().Where(w => w.IsAuthority == false && w.IsEndGrade == true).Select(s => s.Code).ToList();
                allMenuCodeList.AddRange(noAuthMenu);
                // Distinct removes the repeats that appear when several granted menus share
                // ancestors.
                allMenuCodeList = allMenuCodeList.Distinct().ToList();
                // The full code list is logged as JSON on each call.
                LogHelper.WriteLog("allMenuCodeList:" + JsonConvert.SerializeObject(allMenuCodeList), "OP");
                // Only menus whose code made it into the list are returned. IconType is fixed to
                // IconFont, and Order is turned into an int through its string form.
                var res = dbContext.Queryable<BA_SysMenu>().Where(w => allMenuCodeList.Contains(w.Code)).Select(s => new MenuDto
                {
                    Code = s.Code,
                    IsVisibled = s.IsVisibled,
                    PCode = s.CodeParent,
                    Path = s.Url,
                    Icon = s.Icon,
                    IconType = IconType.IconFont,
                    Name = s.Name,
                    Order = int.Parse(s.Order.ToString()),
                    MenuType = s.MenuType,
                }).ToList();
                return res;
            }
        }
        #endregion
        /// <summary>
        /// 获取当前登录用户信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("GetUserInfo")]
        public object GetUserInfo()
        {
            // The arguments are evaluated left to right, so the user id is resolved before the
            // person id.
            try
            {
                var resData = GetLoginUserInfo(GetIdUser(), GetIdPerson());
                return ResultData.Success(resData);
            }
            catch (Exception e)
            {
                // The full exception is logged, but only its message is returned to the caller.
                LogHelper.WriteLog(e.ToString(), "获取当前登录用户信息GetUserInfo");
                return ResultData.Fail(e.Message);
            }
        }
        #region +嵌套类-IconType & MenuDto & UserInfoDto & LoginUserDto

        /// <summary>
        /// 图标类型
        /// </summary>
        public enum IconType : byte
        {
            /// <summary>
            /// 图标库
            /// </summary>
            IconFont,
            /// <summary>
            /// Svg图标
            /// </summary>
            SVG
        }
        /// <summary>
        /// 登录用户菜单信息
        /// </summary>
        public class MenuDto
        {

            public string Code { get; set; }

            /// <summary>
            /// This holds the parent menu code, which lets the client rebuild the tree from the
            /// flat list.
            /// </summary>
            public string PCode { get; set; }

            public bool IsVisibled { get; set; }

            public string Name { get; set; }

            public string Path { get; set; }

            public string Icon { get; set; }

            public IconType IconType { get; set; }

            /// <summary>
            /// Neither menu query here sets IconColor, so it stays null in responses from this
            /// controller.
            /// </summary>
            public IReadOnlyList<string> IconColor { get; set; }

            /// <summary>
            /// This is the sort position, filled from the menu's Order column.
            /// </summary>
            public int Order { get; set; }

            /// <summary>
            /// MenuType is copied unchanged from the menu row.
            /// </summary>
            public byte MenuType { get; set; }
        }
        /// <summary>
        /// This is filled only by the raw SQL in GetUserInfo(decimal), whose column aliases must
        /// match these property names.
        /// </summary>
        public class UserInfoDto
        {
            /// <summary>
            /// 系统皮肤code
            /// </summary>
            public string SkinCode { get; set; }

            /// <summary>
            /// 头像地址
            /// </summary>
            public string Avatar { get; set; }

            /// <summary>
            /// 上一次登录时间
            /// </summary>
            public DateTime? LastLoginTime { get; set; }
        }
        /// <summary>
        /// This is the payload wrapped by ResultData.Success. Language is never set in this
        /// controller.
        /// </summary>
        public class LoginUserDto
        {
            /// <summary>
            /// id
            /// </summary>
            public decimal Id { get; set; }
            /// <summary>
            /// 权限数组 roles
            /// </summary>
            public IReadOnlyList<string> Roles { get; set; }
            /// <summary>
            /// 上次登录系统时间
            /// </summary>
            public DateTime? LastLoginTime { get; set; }
            /// <summary>
            /// 系统皮肤Code
            /// </summary>
            public string SkinCode { get; set; }
            /// <summary>
            /// 头像地址
            /// </summary>
            public string Avatar { get; set; }

            /// <summary>
            /// 菜单数组
            /// </summary>
            public IReadOnlyList<string> AuthMenus { get; set; }

            /// <summary>
            /// 授权(功能)数组
            /// </summary>
            public IReadOnlyList<string> AuthFuns { get; set; }

            /// <summary>
            /// 当前登录用户是否为系统管理员
            /// </summary>
            public bool IsAdmin { get; set; }

            /// <summary>
            /// 当前系统语言(已弃用)
            /// </summary>
            public string Language { get; set; }

            /// <summary>
            /// 菜单树
            /// </summary>
            public IReadOnlyList<MenuDto> Menus { get; set; }

            /// <summary>
            /// This is filled last, from the Name of the person resolved again from the identity.
            /// </summary>
            public string userName { get; set; }
        }

        #endregion
    }
}
