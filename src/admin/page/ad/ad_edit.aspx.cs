/*
 * Serves the create-and-edit form for a Shop_AD record; each request reads the target id from a
 * query string packed inside the paramsPPP parameter, and an id of 0 means a new record. On the
 * first load Bind fills the state and ad-type dropdowns and, when editing, copies the stored
 * record into the page controls. On submit btnSubmit_Click checks the button permission, reads the
 * controls back into an entity through SetValue, inserts or updates it, logs the operation and
 * redirects to the list page with the same query string. GetQueryString and MyUrlDeCode are
 * standalone static helpers for splitting and decoding URL strings.
 */
using Common;
using Common.API;
using Common.Define;
using static Common.Define.Configure;
using Model;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;

namespace velroVik.admin.page.ad
{
    public partial class ad_edit : BasePage
    {
        /// <summary>
        /// Data access for Shop_AD rows; Bind uses it to load a record and the submit handler uses
        /// it to insert or update one.
        /// </summary>
        private BaseDao<Model.Shop_AD> baseDao = new BaseDao<Model.Shop_AD>();
        /// <summary>
        /// Zero selects create mode. It is set again on every request, postbacks included, because
        /// page fields do not survive between requests.
        /// </summary>
        private int editId = 0;
        /// <summary>
        /// Passed to CheckRole. When it is false, both save branches skip the button-permission
        /// test.
        /// </summary>
        private bool isCheck = true;
        /// <summary>
        /// Holds the loaded record's video value in edit mode and stays empty when creating. It is
        /// public so it can be read outside the class.
        /// </summary>
        public string video="";

        protected void Page_Load(object sender, EventArgs e)
        {
            CheckRole(HttpContext.Current.Request.FilePath, isCheck);
            // The real parameters arrive as one query string inside paramsPPP, so that value is
            // parsed a second time to reach editId.
            NameValueCollection queryString = HttpUtility.ParseQueryString(Request.QueryString["paramsPPP"]);
            // A missing or empty editId gives 0. A non-numeric one makes Convert.ToInt32 throw
            // before Bind runs.
            editId = string.IsNullOrEmpty(queryString["editId"]) ? 0 : Convert.ToInt32(queryString["editId"]);

            // Binding only on the first request keeps the values the user posted in the controls,
            // which the submit handler then reads.
            if (!IsPostBack)
            {
                Bind();
            }
        }

        /// <summary>
        /// 将Url字符串转化为NameValueCollection集合
        /// </summary>
        /// <param name="queryString">Url字符串</param>
        /// <param name="encoding">编码方式</param>
        /// <param name="isEncoded">是否经过编码</param>
        /// <returns>NameValueCollection集合</returns>
        public static NameValueCollection GetQueryString(string queryString, Encoding encoding, bool isEncoded)
        {
            // Every '?' is removed, not only a leading one, before splitting.
            queryString = queryString.Replace("?", "");
            // Keys are matched without regard to case, so a later 'ID' overwrites an earlier 'id'.
            NameValueCollection result = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            if (!string.IsNullOrEmpty(queryString))
            {
                int count = queryString.Length;
                // Each outer pass reads one key/value segment. The inner loop leaves i on the '&'
                // that ends the segment, or on count, and the outer i++ then steps past that '&'.
                for (int i = 0; i < count; i++)
                {
                    int startIndex = i;
                    int index = -1;
                    while (i < count)
                    {
                        char item = queryString[i];
                        if (item == '=')
                        {
                            // Only the first '=' of a segment splits key from value, so 'a=b=c'
                            // gives key 'a' and value 'b=c'.
                            if (index < 0)
                            {
                                index = i;
                            }
                        }
                        else if (item == '&')
                        {
                            break;
                        }
                        i++;
                    }
                    string key = null;
                    string value = null;
                    if (index >= 0)
                    {
                        // Trace of 'a=1&b=2': the first segment stops at i=3 with index=1, giving
                        // key 'a' and a value of length 3-1-1=1, which is '1'. The second segment
                        // runs to i=7 with index=5, giving 'b' and '2'.
                        key = queryString.Substring(startIndex, index - startIndex);
                        value = queryString.Substring(index + 1, (i - index) - 1);
                    }
                    else
                    {
                        // A segment without '=' becomes a key whose value stays null, so 'flag'
                        // maps to null.
                        key = queryString.Substring(startIndex, i - startIndex);
                    }
                    if (isEncoded)
                    {
                        result[MyUrlDeCode(key, encoding)] = MyUrlDeCode(value, encoding);
                    }
                    else
                    {
                        result[key] = value;
                    }
                    if ((i == (count - 1)) && (queryString[i] == '&'))
                    {
                        result[key] = string.Empty;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 正确解码URL
        /// </summary>
        /// <param name="str"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public static string MyUrlDeCode(string str, Encoding encoding)
        {
            // With no encoding given, the input is decoded as UTF-8 and encoded again. If that
            // round trip reproduces the string, it is taken as UTF-8; otherwise it is decoded as
            // gb2312.
            if (encoding == null)
            {
                Encoding utf8 = Encoding.UTF8;
                //首先用utf-8进行解码                     
                string code = HttpUtility.UrlDecode(str.ToUpper(), utf8);
                //将已经解码的字符再次进行编码.
                string encode = HttpUtility.UrlEncode(code, utf8).ToUpper();
                if (str == encode)
                    encoding = Encoding.UTF8;
                else
                    encoding = Encoding.GetEncoding("gb2312");
            }
            return HttpUtility.UrlDecode(str, encoding);
        }

        private void Bind()
        {
            try
            {
                // The state list comes from the ADState enum and the type list from AD_Type rows
                // not marked deleted. Both pass the ChooseItem.ALL value as the last argument to
                // ddlBind.
                ddlState.DataSource = ListTypeForEnum<ADState>();
                BasePage.ddlBind(ddlState, "text", "value", ((int)ChooseItem.ALL).ToString());

                var adtList = db.AD_Type.Where(a => a.isDelete == (int)ComDel.Exist).ToList();
                ddlAdTypeId.DataSource = adtList;
                BasePage.ddlBind(ddlAdTypeId, "typeName", "id", ((int)ChooseItem.ALL).ToString());

                // The dropdowns are filled before the record is bound, so any selection made by
                // the binding can find its item.
                if (editId != 0)
                {
                    var m = baseDao.GetById(editId);
                    // Any exception while loading or binding the record is logged and shown as an
                    // alert by the catch below.
                    BindHelper.EntityBindingToControls(m, Page.Controls);
                    video = m.video;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(GetType(), ex);
                PageHelper.Alert("错误！", "页面初始化失败，请重试！");
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                Model.Shop_AD checkModel;
                if (editId == 0)
                {
                    // When checking is on, the comma-separated buttonIds of the permission must
                    // include the Save operator code; with isCheck false the test is skipped.
                    if (!isCheck || permission.buttonIds.Split(',').Contains(((int)OperatorType.Save).ToString()))
                    {
                        checkModel = null;
                        if (checkModel == null)
                        {
                            var m = new Model.Shop_AD();
                            // The control values are read first and insDateTime is set afterwards,
                            // so the server time in yyyy-MM-dd HH:mm:ss form replaces anything
                            // posted in that field.
                            SetValue(m);
                            m.insDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                            var result = baseDao.Insert(m);
                            if (result)
                            {
                                SetLog.SetOperLog(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "广告查看", (int)OperatorType.Save, m);
                                // Passing false lets the response finish without Response.End, so
                                // no ThreadAbortException reaches the catch and gets reported as a
                                // save failure. The current query string is carried over to the
                                // list page.
                                Response.Redirect("ad_list.aspx" + HttpContext.Current.Request.Url.Query, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "添加失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "已存在！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", StatusCodeEnum.Unauthorized.GetEnumText());
                    }
                }
                else
                {
                    if (!isCheck || permission.buttonIds.Split(',').Contains(((int)OperatorType.Edit).ToString()))
                    {
                        Model.Shop_AD ad = baseDao.GetById(editId);
                        checkModel = null;
                        if (checkModel == null)
                        {
                            // The copy is taken before SetValue overwrites the entity in place, so
                            // the log receives both the old and the new values.
                            var oldValue = BindHelper.CloneV2<Model.Shop_AD, Model.Shop_AD>.Trans(ad);
                            SetValue(ad);
                            var result = baseDao.Update(ad);
                            if (result)
                            {
                                SetLog.SetOperLog(operLog, Request.Url.ToString().Split('/').Last().Split('?').First(), "广告查看", (int)OperatorType.Edit, ad, oldValue);
                                Response.Redirect("ad_list.aspx" + HttpContext.Current.Request.Url.Query, false);
                            }
                            else
                            {
                                PageHelper.Alert("提示！", "修改失败！");
                            }
                        }
                        else
                        {
                            PageHelper.Alert("提示！", "已存在！");
                        }
                    }
                    else
                    {
                        PageHelper.Alert("提示！", StatusCodeEnum.Unauthorized.GetEnumText());
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(GetType(), ex);
                PageHelper.Alert("错误！", "保存失败，请重试！");
            }
        }

        /// <summary>
        /// Copies the page's control values onto the given entity; both the insert path and the
        /// update path use it.
        /// </summary>
        private void SetValue(Model.Shop_AD ad)
        {
            BindHelper.EntityGetFromControls(ad, Page.Controls);
        }
    }
}
