-- velroVik 数据库脚本：建表与首次运行所需的数据
-- Schema script for velroVik: one table per entity in namespace Model, plus the seed a first run needs.

-- 用户
CREATE TABLE [dbo].[User_Users] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [openId] NVARCHAR(64) NULL,
    [tcNO] NVARCHAR(20) NULL,
    [nickName] NVARCHAR(50) NULL,
    [headPic] NVARCHAR(500) NULL,
    [phone] NVARCHAR(20) NULL,
    [sex] INT NULL,
    [country] NVARCHAR(50) NULL,
    [prov] NVARCHAR(50) NULL,
    [city] NVARCHAR(50) NULL,
    [state] INT NULL,
    [insDateTime] NVARCHAR(20) NULL
)
GO

-- 用户推荐关系
CREATE TABLE [dbo].[User_Rela] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [userId] INT NULL,
    [openId] NVARCHAR(64) NULL,
    [lUserId] INT NULL,
    [lOpenId] NVARCHAR(64) NULL,
    [insDateTime] NVARCHAR(20) NULL
)
GO

-- 用户分享
CREATE TABLE [dbo].[User_Share] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [userId] INT NULL,
    [lUserId] INT NULL,
    [shareType] INT NULL,
    [insDateTime] NVARCHAR(20) NULL
)
GO

-- 用户交易明细
CREATE TABLE [dbo].[User_InOutDetail] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [userId] INT NULL,
    [amount] DECIMAL(18, 2) NULL,
    [tranType] INT NULL,
    [insDateTime] NVARCHAR(20) NULL
)
GO

-- 用户提现
CREATE TABLE [dbo].[User_With] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [userId] INT NULL,
    [amount] DECIMAL(18, 2) NULL,
    [state] INT NULL,
    [insDateTime] NVARCHAR(20) NULL,
    [passDateTime] NVARCHAR(20) NULL
)
GO

-- 门店
CREATE TABLE [dbo].[Shop_Shop] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [userId] INT NULL,
    [shopNO] NVARCHAR(20) NULL,
    [shopName] NVARCHAR(50) NULL,
    [shopLogo] NVARCHAR(200) NULL,
    [shopDetail] NVARCHAR(MAX) NULL,
    [viewCount] INT NULL,
    [fansCount] INT NULL,
    [collocationCount] INT NULL,
    [seeCount] INT NULL,
    [balance] DECIMAL(18, 2) NULL,
    [state] INT NULL,
    [insDateTime] NVARCHAR(20) NULL
)
GO

-- 门店交易明细
CREATE TABLE [dbo].[Shop_InOutDetail] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [shopId] INT NULL,
    [amount] DECIMAL(18, 2) NULL,
    [tranType] INT NULL,
    [insDateTime] NVARCHAR(20) NULL
)
GO

-- 门店粉丝
CREATE TABLE [dbo].[Shop_Fans] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [userId] INT NULL,
    [shopId] INT NULL,
    [insDateTime] NVARCHAR(20) NULL
)
GO

-- 门店广告
CREATE TABLE [dbo].[Shop_AD] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [userId] INT NULL,
    [shopId] INT NULL,
    [adTypeId] INT NULL,
    [adTitle] NVARCHAR(100) NULL,
    [pics] NVARCHAR(MAX) NULL,
    [video] NVARCHAR(200) NULL,
    [detail2] NVARCHAR(MAX) NULL,
    [state] INT NULL,
    [insDateTime] NVARCHAR(20) NULL
)
GO

-- 广告类型
CREATE TABLE [dbo].[AD_Type] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [typeName] NVARCHAR(50) NULL,
    [isView] INT NULL,
    [isDelete] INT NULL
)
GO

-- 广告记录（收藏、关注、足迹）
CREATE TABLE [dbo].[AD_Records] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [userId] INT NULL,
    [shopId] INT NULL,
    [adId] INT NULL,
    [typeId] INT NULL,
    [isDelete] INT NULL,
    [insDateTime] NVARCHAR(20) NULL
)
GO

-- 广告使用的充值方案
CREATE TABLE [dbo].[AD_RechargePlan] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [rpId] INT NULL
)
GO

-- 管理员
CREATE TABLE [dbo].[Sys_Admin] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [adminName] NVARCHAR(50) NULL,
    [password] NVARCHAR(100) NULL,
    [roleId] INT NULL
)
GO

-- 角色
CREATE TABLE [dbo].[Sys_Role] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [roleName] NVARCHAR(50) NULL,
    [description] NVARCHAR(500) NULL
)
GO

-- 菜单
CREATE TABLE [dbo].[Sys_Menu] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [menuSn] NVARCHAR(20) NULL,
    [menuName] NVARCHAR(50) NULL,
    [menuUrl] NVARCHAR(200) NULL,
    [parentSn] NVARCHAR(20) NULL,
    [sort] INT NULL
)
GO

-- 角色菜单权限
CREATE TABLE [dbo].[Sys_Permission] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [roleId] INT NULL,
    [menuSn] NVARCHAR(20) NULL,
    [menuName] NVARCHAR(50) NULL,
    [menuUrl] NVARCHAR(200) NULL,
    [parentSn] NVARCHAR(20) NULL,
    [sort] INT NULL,
    [buttonIds] NVARCHAR(500) NULL
)
GO

-- 操作日志
CREATE TABLE [dbo].[Sys_OperLog] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [operatorId] INT NULL,
    [pageUrl] NVARCHAR(200) NULL,
    [menuName] NVARCHAR(50) NULL,
    [operType] INT NULL,
    [newValue] NVARCHAR(MAX) NULL,
    [oldValue] NVARCHAR(MAX) NULL,
    [insDateTime] NVARCHAR(20) NULL
)
GO

-- 基础设置
CREATE TABLE [dbo].[Sys_BaseSet] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [maxPacketCount] INT NULL,
    [seePercent] DECIMAL(18, 2) NULL,
    [sharePercent] DECIMAL(18, 2) NULL,
    [recommendPercent] DECIMAL(18, 2) NULL,
    [minWithAmount] DECIMAL(18, 2) NULL,
    [withFeePrecrnt] DECIMAL(18, 2) NULL,
    [recommendFrozenDays] INT NULL,
    [defaultShopLogo] NVARCHAR(200) NULL
)
GO

-- 充值方案
CREATE TABLE [dbo].[Sys_RechargePlan] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [rpName] NVARCHAR(50) NULL,
    [amount] DECIMAL(18, 2) NULL,
    [seconds] INT NULL,
    [num] INT NULL,
    [sort] INT NULL,
    [isView] INT NULL,
    [insDateTime] NVARCHAR(20) NULL
)
GO

-- 角色：超级管理员（admin.ashx 不列出 roleId 为 2 的管理员，故用 1）
INSERT INTO [dbo].[Sys_Role] ([roleName], [description]) VALUES (N'超级管理员', N'拥有全部菜单与按钮权限')
GO

-- 管理员：登录名 admin，密码 admin123（明文保存，admin.ashx 的 edit 也按明文写入）
INSERT INTO [dbo].[Sys_Admin] ([adminName], [password], [roleId]) VALUES (N'admin', N'admin123', 1)
GO

-- 菜单：一级菜单（menuUrl 为空）与页面菜单；页面菜单的 menuUrl 即页面或其 ashx 传给 CheckRole 的路径
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M01', N'用户管理', NULL, NULL, 1)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0101', N'用户列表', N'/admin/page/users/users_list.aspx', N'M01', 1)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0102', N'团队列表', N'/admin/page/team/team_list.aspx', N'M01', 2)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0103', N'分享列表', N'/admin/page/share/share_list.aspx', N'M01', 3)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0104', N'用户交易明细', N'/admin/page/userInOut/userInOut_list.aspx', N'M01', 4)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0105', N'提现列表', N'/admin/page/with/with_list.aspx', N'M01', 5)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M02', N'门店管理', NULL, NULL, 2)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0201', N'门店列表', N'/admin/page/shop/shop_list.aspx', N'M02', 1)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0202', N'门店交易明细', N'/admin/page/shopInOut/shopInOut_list.aspx', N'M02', 2)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0203', N'粉丝列表', N'/admin/page/fans/fans_list.aspx', N'M02', 3)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0204', N'关注列表', N'/admin/page/follow/follow_list.aspx', N'M02', 4)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0205', N'收藏列表', N'/admin/page/collection/collection_list.aspx', N'M02', 5)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0206', N'足迹列表', N'/admin/page/footPrint/footPrint_list.aspx', N'M02', 6)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M03', N'广告管理', NULL, NULL, 3)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0301', N'广告类型列表', N'/admin/page/adType/adType_list.aspx', N'M03', 1)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0302', N'广告列表', N'/admin/page/ad/ad_list.aspx', N'M03', 2)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0303', N'广告编辑', N'/admin/page/ad/ad_edit.aspx', N'M03', 3)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0304', N'充值方案列表', N'/admin/page/rechargePlan/rechargePlan_list.aspx', N'M03', 4)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0305', N'充值方案编辑', N'/admin/page/rechargePlan/rechargePlan_edit.aspx', N'M03', 5)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M04', N'系统管理', NULL, NULL, 4)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0401', N'管理员列表', N'/admin/page/admin/admin_list.aspx', N'M04', 1)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0402', N'角色列表', N'/admin/page/role/role_list.aspx', N'M04', 2)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0403', N'角色编辑', N'/admin/page/role/role_edit.aspx', N'M04', 3)
GO
INSERT INTO [dbo].[Sys_Menu] ([menuSn], [menuName], [menuUrl], [parentSn], [sort]) VALUES (N'M0404', N'基础设置', N'/admin/page/baseSet/baseSet_list.aspx', N'M04', 4)
GO

-- 角色 1 的权限：每个菜单一行，buttonIds 含全部按钮 id
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M01', N'用户管理', NULL, NULL, 1, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0101', N'用户列表', N'/admin/page/users/users_list.aspx', N'M01', 1, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0102', N'团队列表', N'/admin/page/team/team_list.aspx', N'M01', 2, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0103', N'分享列表', N'/admin/page/share/share_list.aspx', N'M01', 3, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0104', N'用户交易明细', N'/admin/page/userInOut/userInOut_list.aspx', N'M01', 4, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0105', N'提现列表', N'/admin/page/with/with_list.aspx', N'M01', 5, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M02', N'门店管理', NULL, NULL, 2, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0201', N'门店列表', N'/admin/page/shop/shop_list.aspx', N'M02', 1, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0202', N'门店交易明细', N'/admin/page/shopInOut/shopInOut_list.aspx', N'M02', 2, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0203', N'粉丝列表', N'/admin/page/fans/fans_list.aspx', N'M02', 3, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0204', N'关注列表', N'/admin/page/follow/follow_list.aspx', N'M02', 4, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0205', N'收藏列表', N'/admin/page/collection/collection_list.aspx', N'M02', 5, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0206', N'足迹列表', N'/admin/page/footPrint/footPrint_list.aspx', N'M02', 6, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M03', N'广告管理', NULL, NULL, 3, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0301', N'广告类型列表', N'/admin/page/adType/adType_list.aspx', N'M03', 1, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0302', N'广告列表', N'/admin/page/ad/ad_list.aspx', N'M03', 2, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0303', N'广告编辑', N'/admin/page/ad/ad_edit.aspx', N'M03', 3, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0304', N'充值方案列表', N'/admin/page/rechargePlan/rechargePlan_list.aspx', N'M03', 4, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0305', N'充值方案编辑', N'/admin/page/rechargePlan/rechargePlan_edit.aspx', N'M03', 5, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M04', N'系统管理', NULL, NULL, 4, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0401', N'管理员列表', N'/admin/page/admin/admin_list.aspx', N'M04', 1, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0402', N'角色列表', N'/admin/page/role/role_list.aspx', N'M04', 2, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0403', N'角色编辑', N'/admin/page/role/role_edit.aspx', N'M04', 3, N'10,20,30,40,50,60,70,80')
GO
INSERT INTO [dbo].[Sys_Permission] ([roleId], [menuSn], [menuName], [menuUrl], [parentSn], [sort], [buttonIds]) VALUES (1, N'M0404', N'基础设置', N'/admin/page/baseSet/baseSet_list.aspx', N'M04', 4, N'10,20,30,40,50,60,70,80')
GO

-- 基础设置（单行）
INSERT INTO [dbo].[Sys_BaseSet] ([maxPacketCount], [seePercent], [sharePercent], [recommendPercent], [minWithAmount], [withFeePrecrnt], [recommendFrozenDays], [defaultShopLogo]) VALUES (100, 0.5, 0.2, 0.1, 1.0, 0.01, 7, N'')
GO
