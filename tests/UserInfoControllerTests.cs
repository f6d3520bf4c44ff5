using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ralrolix.Start.Tests
{
    /// <summary>
    /// GET api/UserInfo/GetUserInfo through the real program, on a temporary SQLite file made from
    /// src/schema.sql. Menus L1 to L5 form one chain; F1 grants L5 to the role CLERK; N needs no
    /// authority; H is invisible and only F2 grants it.
    /// </summary>
    public class UserInfoControllerTests : IDisposable
    {
        private readonly string dbPath = Path.Combine(Path.GetTempPath(), $"userinfo-{Guid.NewGuid():N}.db");

        private readonly WebApplicationFactory<Program> factory;

        public UserInfoControllerTests()
        {
            factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.UseSetting("Db:ConnectionString", $"Data Source={dbPath}"));
            using var db = new SqliteConnection($"Data Source={dbPath}");
            db.Execute(File.ReadAllText(Path.Combine(factory.Services.GetRequiredService<IWebHostEnvironment>().ContentRootPath, "schema.sql")));
            Insert(db, "AC_SysRoles", new { Id = 1, Code = "ADMIN", RFlags = 7 }, new { Id = 2, Code = "CLERK", RFlags = 1 });
            Insert(db, "AC_SysUsers", new { Id = 1, UserName = "admin", IdSysSkin = 1 }, new { Id = 2, UserName = "clerk", IdSysSkin = 9 });
            Insert(db, "OR_Person", new { Id = 1, PsnNum = "admin", LoginName = "admin", Name = "Wang", HeadUrl = "/wang.png" },
                new { Id = 2, PsnNum = "clerk", LoginName = "clerk", Name = "Li", HeadUrl = "/li.png" });
            Insert(db, "BA_SysSkin", new { Id = 1, Code = "blue" });
            Insert(db, "AC_SysUserLogin", new { IdSysUsers = 1, LastLoginTime = new DateTime(2026, 12, 1, 8, 30, 0) });
            Insert(db, "REF_User_Roles", new { IdSysUsers = 1, IdSysRoles = 1 }, new { IdSysUsers = 2, IdSysRoles = 2 });
            Insert(db, "BA_FunctionAuth", new { Id = 1, InIdCode = "F1", MenuCode = "L5" }, new { Id = 2, InIdCode = "F2", MenuCode = "H" });
            Insert(db, "AUTH_Role_Command", new { IdSysRoles = 2, IdFunctionAuth = 1 });
            var chain = Enumerable.Range(1, 5).Select(i => new { Code = $"L{i}", CodeParent = i == 1 ? null : $"L{i - 1}", Order = i, IsVisibled = true, IsAuthority = true, IsEndGrade = i == 5 });
            Insert(db, "BA_SysMenu", chain.Append(new { Code = "N", CodeParent = "L1", Order = 6, IsVisibled = true, IsAuthority = false, IsEndGrade = true })
                .Append(new { Code = "H", CodeParent = (string)null, Order = 7, IsVisibled = false, IsAuthority = true, IsEndGrade = true }).ToArray());
        }

        [Fact]
        public async Task AdministratorGetsEveryMenuAndFunction()
        {
            var (status, body) = await GetUserInfo("admin");

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("\"lastLoginTime\":\"\\/Date(", body);
            var result = JObject.Parse(body);
            Assert.True((bool)result["isSuccess"]);
            var data = result["data"];
            Assert.Equal(1m, (decimal)data["id"]);
            Assert.Equal(new[] { "ADMIN" }, data["roles"].Values<string>());
            Assert.True((bool)data["isAdmin"]);
            Assert.Equal("/wang.png", (string)data["avatar"]);
            Assert.Equal("blue", (string)data["skinCode"]);
            Assert.Equal("Wang", (string)data["userName"]);
            Assert.Equal(new[] { "F1", "F2" }, data["authFuns"].Values<string>().OrderBy(c => c));
            var menuCodes = data["menus"].Select(m => (string)m["code"]).ToList();
            Assert.Equal(new[] { "H", "L1", "L2", "L3", "L4", "L5", "N" }, menuCodes.OrderBy(c => c));
            Assert.Equal(menuCodes, data["authMenus"].Values<string>());
        }

        [Fact]
        public async Task OtherUserGetsGrantedMenusWithThreeLevelsOfParents()
        {
            var (status, body) = await GetUserInfo("clerk");

            Assert.Equal(HttpStatusCode.OK, status);
            var data = JObject.Parse(body)["data"];
            Assert.False((bool)data["isAdmin"]);
            Assert.Equal(new[] { "CLERK" }, data["roles"].Values<string>());
            Assert.Equal(new[] { "F1" }, data["authFuns"].Values<string>());
            Assert.Null((string)data["skinCode"]);
            var menuCodes = data["menus"].Select(m => (string)m["code"]).ToList();
            Assert.Equal(new[] { "L2", "L3", "L4", "L5", "N" }, menuCodes.OrderBy(c => c));
            Assert.Equal(menuCodes, data["authMenus"].Values<string>());
            var granted = data["menus"].Single(m => (string)m["code"] == "L5");
            Assert.Equal("L4", (string)granted["pCode"]);
            Assert.Equal(5, (int)granted["order"]);
        }

        [Fact]
        public async Task NameWithoutRecordsGetsFailResult()
        {
            var (status, body) = await GetUserInfo("nobody");

            Assert.Equal(HttpStatusCode.OK, status);
            var result = JObject.Parse(body);
            Assert.False((bool)result["isSuccess"]);
            Assert.False(string.IsNullOrEmpty((string)result["message"]));
            Assert.Equal(JTokenType.Null, result["data"].Type);
        }

        [Fact]
        public async Task CallerWithoutTokenIsRefused()
        {
            var (status, _) = await GetUserInfo(null);

            Assert.Equal(HttpStatusCode.Unauthorized, status);
        }

        public void Dispose()
        {
            factory.Dispose();
            SqliteConnection.ClearAllPools();
            File.Delete(dbPath);
        }

        private async Task<(HttpStatusCode, string)> GetUserInfo(string name)
        {
            var client = factory.CreateClient();
            if (name != null)
            {
                var key = factory.Services.GetRequiredService<IConfiguration>()["Jwt:Key"];
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
                {
                    Claims = new Dictionary<string, object> { ["name"] = name },
                    SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)), SecurityAlgorithms.HmacSha256),
                }));
            }
            var response = await client.GetAsync("api/UserInfo/GetUserInfo");
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        private static void Insert(SqliteConnection db, string table, params object[] rows)
        {
            var names = rows[0].GetType().GetProperties().Select(p => p.Name).ToList();
            db.Execute($"INSERT INTO {table} ({string.Join(", ", names.Select(n => $"[{n}]"))}) VALUES ({string.Join(", ", names.Select(n => "@" + n))})", rows);
        }
    }
}
