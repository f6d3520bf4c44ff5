-- Tables that UserInfoController reads, with the columns it uses; for SQL Server and SQLite alike.
CREATE TABLE OR_Person (
    Id DECIMAL(18,0) PRIMARY KEY,
    PsnNum NVARCHAR(50),
    LoginName NVARCHAR(50),
    Name NVARCHAR(50),
    HeadUrl NVARCHAR(500)
);

CREATE TABLE AC_SysUsers (
    Id DECIMAL(18,0) PRIMARY KEY,
    UserName NVARCHAR(50),
    IdSysSkin DECIMAL(18,0)
);

CREATE TABLE BA_SysSkin (
    Id DECIMAL(18,0) PRIMARY KEY,
    Code NVARCHAR(50)
);

CREATE TABLE AC_SysUserLogin (
    IdSysUsers DECIMAL(18,0),
    LastLoginTime DATETIME
);

CREATE TABLE AC_SysRoles (
    Id DECIMAL(18,0) PRIMARY KEY,
    Code NVARCHAR(50),
    RFlags INT
);

CREATE TABLE REF_User_Roles (
    IdSysUsers DECIMAL(18,0),
    IdSysRoles DECIMAL(18,0)
);

CREATE TABLE BA_FunctionAuth (
    Id DECIMAL(18,0) PRIMARY KEY,
    InIdCode NVARCHAR(50),
    MenuCode NVARCHAR(50)
);

CREATE TABLE AUTH_Role_Command (
    IdSysRoles DECIMAL(18,0),
    IdFunctionAuth DECIMAL(18,0)
);

CREATE TABLE BA_SysMenu (
    Code NVARCHAR(50) PRIMARY KEY,
    CodeParent NVARCHAR(50),
    [Name] NVARCHAR(50),
    [Url] NVARCHAR(200),
    Icon NVARCHAR(50),
    IconType TINYINT,
    [Order] DECIMAL(18,0),
    MenuType TINYINT,
    IsVisibled BIT,
    IsAuthority BIT,
    IsEndGrade BIT
);
