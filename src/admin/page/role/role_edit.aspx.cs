/*
 * Code-behind for the role edit form. On load it checks access with _flag_Add_Edit_Btn, reads
 * editId from the encoded paramsP value and, on first display, shows the role's name and
 * description. On submit, inside one TransactionScope, it looks up a role with the same name,
 * inserts or updates the role, then rewrites its menu permissions from the JSON tree held in the
 * hidden field hfd. Each step is ANDed into success. Only if it stays true is the scope completed
 * and the user redirected to the role list; otherwise the page alerts and the scope ends
 * uncompleted.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Transactions;
using System.Web.UI.WebControls;

namespace velroVik.admin.page.role
{
    public partial class role_edit : BasePage
    {
        BaseDao<Sys_Role> baseDao = new BaseDao<Sys_Role>();
        BaseDao<Sys_Permission> permissionBaseDao = new BaseDao<Sys_Permission>();
        /// <summary>
        /// 0 means a new role; any other value is the id of the role being edited.
        /// </summary>
        int editId = 0;
        protected void Page_Load(object sender, EventArgs e)
        {
            // The same flag gates the Add and Update checks in btnSubmit_Click: when false, those
            // checks are skipped.
            CheckRole(System.Web.HttpContext.Current.Request.FilePath, _flag_Add_Edit_Btn);
            NameValueCollection queryString = System.Web.HttpUtility.ParseQueryString(Request.QueryString["paramsP"]);
            // A missing or empty editId gives 0. This is parsed on every request, so the submit
            // handler sees it too.
            editId = string.IsNullOrEmpty(queryString["editId"]) ? 0 : Convert.ToInt32(queryString["editId"]);
            if (!IsPostBack)
            {
                Bind();
            }
        }
        /// <summary>
        /// 初始化页面
        /// </summary>
        private void Bind()
        {
            try
            {
                if (editId != 0)
                {
                    Sys_Role role = baseDao.GetById(editId);

                    // The fields are set by hand here, while SetValue reads them back through
                    // BindHelper.
                    txtRoleName.Text = role.roleName;
                    txaDescription.Value = role.description;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }
        /// <summary>
        /// 表单提交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                // success starts true; duplicates, refusals and failed writes below can only clear
                // it.
                bool success = true;
                // Every write in this handler runs inside this scope, which is completed only when
                // success is still true at the end.
                using (TransactionScope scope = new TransactionScope())
                {
                    // 判断操作是否已存在
                    Sys_Role query = new Sys_Role();
                    // The lookup uses the name exactly as typed, with no trimming.
                    query.roleName = txtRoleName.Text;
                    Sys_Role sameNameRole = baseDao.GetEntityByQuery(query);

                    // 若Id为0，新增数据
                    Sys_Role role = null;
                    if (editId == 0)
                    {
                        // buttonIds is split on commas, so the Add code must appear as a whole
                        // item.
                        if (_flag_Add_Edit_Btn == false || permission.buttonIds.Split(',').Contains(((int)buttonEnum.Add).ToString()))
                        {
                            if (sameNameRole == null)
                            {
                                role = new Sys_Role();
                                SetValue(role);
                                // &= does not short-circuit, so after a failed Insert,
                                // SaveSetRolePermission still runs; its false result only prevents
                                // scope.Complete.
                                success &= baseDao.Insert(role);
                                // This is called after Insert, and the permission rows take their
                                // roleId from role.id at this point.
                                success &= SaveSetRolePermission(role);

                                if (success)
                                {
                                    //添加修改日志
                                    SetLog.SetOperLog(this.operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "权限编辑页面", (int)buttonEnum.Add, role);
                                }
                                else
                                {
                                    PageHelper.Alert("提示！", "添加失败！");
                                }
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "权限名称已存在！");
                                success = false;
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", EnumExtension.GetEnumText(StatusCodeEnum.NoPermission));
                            success = false;
                        }
                    }
                    //编辑
                    else
                    {
                        if (_flag_Add_Edit_Btn == false || permission.buttonIds.Split(',').Contains(((int)buttonEnum.Update).ToString()))
                        {
                            role = baseDao.GetById(editId);
                            // 判断权限是否已存在
                            if (sameNameRole == null || (sameNameRole != null && role.roleName == txtRoleName.Text))
                            {
                                // The copy is taken before SetValue overwrites the role, so the
                                // log gets the previous field values.
                                Sys_Role oldValue = BindHelper.CloneV2<Sys_Role, Sys_Role>.Trans(role);
                                SetValue(role);
                                success &= baseDao.Update(role);
                                success &= SaveSetRolePermission(role);
                                if (success)
                                {
                                    //添加修改日志
                                    SetLog.SetOperLog(this.operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "权限编辑页面", (int)buttonEnum.Update, role, oldValue);
                                }
                                else
                                {
                                    PageHelper.Alert("提示！", "修改失败！");
                                }
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "权限名称已存在！");
                                success = false;
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", EnumExtension.GetEnumText(StatusCodeEnum.NoPermission));
                            success = false;
                        }
                    }
                    // Only a whole save completes: a failed insert, a refusal or an exception rolls
                    // the role and its permissions back.
                    if (success)
                    {
                        scope.Complete();
                    }
                }
                // Refused, duplicate and failed saves clear success, so the page stays and shows its
                // alert.
                if (success)
                {
                    Response.Redirect("role_list.aspx" + System.Web.HttpContext.Current.Request.Url.Query, false);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(this.GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }

        /// <summary>
        /// 设置权限
        /// </summary>
        /// <param name="role">角色对象</param>
        private bool SaveSetRolePermission(Sys_Role role)
        {
            // Replaces all of the role's permission rows. It deletes the old rows, then inserts
            // one row for each posted parent menu and one for each posted child menu that exists
            // in Sys_Menu. It returns false if any insert reports failure.
            bool success = true;
            // 删除该角色原有权限
            if (role.id != 0)
            {
                // A role with id 0 skips the delete. For id 7 the statement is "delete from
                // Sys_Permission where roleId=7".
                string sqlString = "delete from Sys_Permission where roleId=" + role.id;
                permissionBaseDao.DeleteRangeSql(sqlString);
            }


            // hfd holds JSON shaped like MenuP, for example
            // [{"menuSn":"A","menuList":[{"menuSn":"A1","buttonIds":"1,2"}]}].
            List<MenuP> menuTreeList = JsonHelper.Deserialize<List<MenuP>>(hfd.Value);

            // 设置菜单菜单权限
            foreach (MenuP menuP in menuTreeList)
            {
                // 父级菜单
                Sys_Permission p = new Sys_Permission();
                // URL, name and sort come from Sys_Menu; from the posted JSON only menuSn and
                // buttonIds are used.
                Sys_Menu parMenu = db.Sys_Menu.Where(m => m.menuSn == menuP.menuSn).FirstOrDefault();

                // A parent whose menuSn has no Sys_Menu row is skipped together with all of its
                // children.
                if (parMenu != null)
                {
                    p.roleId = role.id;
                    p.menuSn = menuP.menuSn;
                    p.menuUrl = parMenu.menuUrl;
                    p.menuName = parMenu.menuName;
                    p.sort = parMenu.sort;

                    // The parent row is inserted without buttonIds or parentSn; only child rows
                    // carry them.
                    success &= permissionBaseDao.Insert(p);

                    // 子级菜单
                    foreach (Menu menu in menuP.menuList)
                    {
                        //查询一级菜单对应的url地址
                        Sys_Menu childMenu = db.Sys_Menu.Where(m => m.menuSn == menu.menuSn).FirstOrDefault();

                        // A child with no matching Sys_Menu row is skipped, while its parent row
                        // is kept.
                        if (childMenu != null)
                        {
                            // 子菜单
                            Sys_Permission permission = new Sys_Permission();
                            permission.roleId = role.id;
                            permission.menuSn = menu.menuSn;
                            permission.menuUrl = childMenu.menuUrl;
                            permission.menuName = childMenu.menuName;
                            permission.sort = childMenu.sort;
                            // 当前菜单的父类菜单id
                            permission.parentSn = childMenu.parentSn;
                            // 当前菜单的按钮
                            permission.buttonIds = menu.buttonIds;

                            success &= permissionBaseDao.Insert(permission);
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// One top-level entry of the hfd JSON: a parent menu serial and its selected child menus.
        /// </summary>
        public class MenuP
        {
            public string menuSn { get; set; }
            public List<Menu> menuList { get; set; }
        }

        /// <summary>
        /// One selected child menu; buttonIds is copied unchanged into Sys_Permission.buttonIds.
        /// </summary>
        public class Menu
        {
            public string menuSn { get; set; }
            public string buttonIds { get; set; }
        }

        /// <summary>
        /// Reads the form controls into the role through BindHelper; both the insert and update
        /// paths use it.
        /// </summary>
        private void SetValue(Sys_Role role)
        {
            //将控件的值赋到表实体
            BindHelper.EntityGetFromControls(role, this.Page.Controls);
        }
    }
}
