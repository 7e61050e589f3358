<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="role_edit.aspx.cs" Inherits="velroVik.admin.page.role.role_edit" %>
<%@ Import Namespace="System.Linq" %>

<script runat="server">
    // 菜单树与该角色已有的权限（JSON），下方脚本据此画出菜单与按钮的勾选框
    protected string MenuData()
    {
        var query = System.Web.HttpUtility.ParseQueryString(Request.QueryString["paramsP"] ?? "");
        int roleId = string.IsNullOrEmpty(query["editId"]) ? 0 : Convert.ToInt32(query["editId"]);
        var data = new
        {
            menus = db.Sys_Menu.OrderBy(m => m.sort).ToList(),
            permissions = db.Sys_Permission.Where(p => p.roleId == roleId).ToList()
        };
        return Newtonsoft.Json.JsonConvert.SerializeObject(data).Replace("</", "<\\/");
    }
</script>

<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title>角色编辑</title>
    <link rel="stylesheet" href="../../css/admin.css" />
    <script src="../../js/list.js"></script>
</head>
<body>
    <form id="roleForm" runat="server">
        <div class="top">
            后台管理：角色编辑
            <a href="../welcome.aspx">首页</a>
            <a href="role_list.aspx">角色列表</a>
            <a href="javascript:void(0)" onclick="list.logout('../ashx/admin/admin.ashx', '../../login.aspx')">退出</a>
        </div>
        <div class="main form">
            <p><label>角色名称</label><asp:TextBox ID="txtRoleName" runat="server"></asp:TextBox></p>
            <p><label>描述</label><textarea id="txaDescription" runat="server" rows="3" cols="50"></textarea></p>
            <asp:HiddenField ID="hfd" runat="server" />
            <div id="menus"></div>
            <p><asp:Button ID="btnSubmit" runat="server" Text="保存" OnClick="btnSubmit_Click" OnClientClick="setMenus();" /></p>
        </div>
    </form>
    <script>
        var data = <%= MenuData() %>;
        // 按钮编号（Sys_Permission.buttonIds）
        var buttons = [[10, '查询'], [20, '添加'], [30, '删除'], [40, '修改'], [50, '批量删除'], [60, '审核通过'], [70, '审核拒绝'], [80, '反向充值']];

        function esc(v) {
            return String(v == null ? '' : v).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/"/g, '&quot;');
        }

        function permissionOf(sn) {
            for (var i = 0; i < data.permissions.length; i++) {
                if (data.permissions[i].menuSn === sn) {
                    return data.permissions[i];
                }
            }
            return null;
        }

        // 画出菜单：一级菜单，其下的子菜单及各自的按钮
        (function () {
            var html = '';
            for (var i = 0; i < data.menus.length; i++) {
                var top = data.menus[i];
                if (top.parentSn) {
                    continue;
                }
                html += '<div class="menu"><label><input type="checkbox" class="topMenu" data-sn="' + esc(top.menuSn) + '"' + (permissionOf(top.menuSn) ? ' checked' : '') + ' /> <b>' + esc(top.menuName) + '</b></label>';
                for (var j = 0; j < data.menus.length; j++) {
                    var child = data.menus[j];
                    if (child.parentSn !== top.menuSn) {
                        continue;
                    }
                    var p = permissionOf(child.menuSn);
                    var ids = p && p.buttonIds ? p.buttonIds.split(',') : [];
                    html += '<div style="margin-left:2em"><label><input type="checkbox" class="childMenu" data-sn="' + esc(child.menuSn) + '" data-parent="' + esc(top.menuSn) + '"' + (p ? ' checked' : '') + ' /> ' + esc(child.menuName) + '</label>：';
                    for (var b = 0; b < buttons.length; b++) {
                        html += ' <label><input type="checkbox" class="btn" data-sn="' + esc(child.menuSn) + '" value="' + buttons[b][0] + '"' + (ids.indexOf(String(buttons[b][0])) >= 0 ? ' checked' : '') + ' />' + buttons[b][1] + '</label>';
                    }
                    html += '</div>';
                }
                html += '</div>';
            }
            document.getElementById('menus').innerHTML = html;
        })();

        // 提交前把勾选的菜单与按钮写入 hfd：[{ menuSn, menuList: [{ menuSn, buttonIds }] }]
        function setMenus() {
            var result = [];
            var tops = document.querySelectorAll('#menus .topMenu');
            for (var i = 0; i < tops.length; i++) {
                var sn = tops[i].getAttribute('data-sn');
                var menuList = [];
                var children = document.querySelectorAll('#menus .childMenu[data-parent="' + sn + '"]');
                for (var j = 0; j < children.length; j++) {
                    if (!children[j].checked) {
                        continue;
                    }
                    var csn = children[j].getAttribute('data-sn');
                    var ids = [];
                    var btns = document.querySelectorAll('#menus .btn[data-sn="' + csn + '"]');
                    for (var b = 0; b < btns.length; b++) {
                        if (btns[b].checked) {
                            ids.push(btns[b].value);
                        }
                    }
                    menuList.push({ menuSn: csn, buttonIds: ids.join(',') });
                }
                if (tops[i].checked || menuList.length > 0) {
                    result.push({ menuSn: sn, menuList: menuList });
                }
            }
            document.getElementById('hfd').value = JSON.stringify(result);
        }
    </script>
</body>
</html>
