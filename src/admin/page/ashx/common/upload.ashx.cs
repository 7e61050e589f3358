/*
 * Accepts uploads for the admin pages and stores them under ~/upload. ProcessRequest picks a
 * branch by the act parameter, and each branch saves the request's first posted file, a resized
 * copy of an image, or a base64 image string into a subfolder named by dic. GetUploadDir turns dic
 * into a physical folder that must stay inside the upload root, and GetUploadExt checks the
 * extension against a per-kind list. Both throw, so the calling method's catch logs the failure
 * and answers with an error. Saved files get new names from a GUID or a timestamp, and the answer
 * is a small JSON object or a relative path. The remaining helpers crop, scale, thumbnail or label
 * images with System.Drawing.
 */
using System;
using System.Web;
using System.IO;
using System.Drawing;

namespace velroVik.admin.page.ashx.common
{
    /// <summary>
    /// 用于图片文件上传的Handler
    /// </summary>
    public class upload : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            // Each branch ends with Response.End, which stops the request there, so at most one
            // branch runs. An unknown act writes nothing.
            if (act == "upload")//上传头像图片
            {
                string dic = context.Request.Params["dic"];
                SavePic(dic);
                context.Response.End();
            }
            if (act == "uploadm")//上传头像图片
            {
                string dic = context.Request.Params["dic"];
                // A missing maxWidth converts to 0.
                int maxWidth = Convert.ToInt32(context.Request.Params["maxWidth"]);
                SavePicm(dic, maxWidth);
                context.Response.End();
            }
            if (act == "saveBase64Image")//展板，图片插件上传图片
            {
                string dic = context.Request.Params["dic"];
                string image = context.Request.Params["image"];
                // Base64ToImage returns the relative path, or null on failure, in which case
                // nothing is written.
                string ret = Base64ToImage(dic, image);
                context.Response.Write(ret);
                context.Response.End();
            }
            if (act == "uploadFile")//上传文件
            {
                string dic = context.Request.Params["dic"];
                SaveFile(dic);
                context.Response.End();
            }
            if (act == "uploadVideo") {
                string dic = context.Request.Params["dic"];
                SaveVideo(dic);
                context.Response.End();
            }
        }

        /// <summary>
        /// 获取upload下的物理目录（以目录分隔符结尾）
        /// </summary>
        private static string GetUploadDir(string dic)
        {
            // MapPath gives the upload root, and GetFullPath normalizes it so it can be compared
            // as a string prefix.
            string basePath = Path.GetFullPath(HttpContext.Current.Server.MapPath("~/upload/"));
            // The trailing separator keeps a sibling folder, whose name merely begins with the
            // root's name, from passing the prefix check below.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) basePath += Path.DirectorySeparatorChar;
            string dirPath = Path.GetFullPath(Path.Combine(basePath, (dic ?? string.Empty).TrimStart('/', '\\')));
            if (!dirPath.EndsWith(Path.DirectorySeparatorChar.ToString())) dirPath += Path.DirectorySeparatorChar;
            // A dic that resolves outside the root, such as "../bin", fails here with
            // ArgumentException.
            if (!dirPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) throw new ArgumentException("dic");
            return dirPath;
        }

        /// <summary>
        /// 允许上传的扩展名：图片、视频、文档与压缩包；服务器可执行的扩展名（如 .aspx）不在其中
        /// </summary>
        private static readonly string[] PicExts = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };
        /// <summary>
        /// Entries are lowercase and include the leading dot, because GetUploadExt compares them
        /// against a lowercased Path.GetExtension result.
        /// </summary>
        private static readonly string[] VideoExts = { ".mp4", ".mov", ".m4v", ".3gp", ".avi", ".wmv", ".flv", ".mkv", ".webm" };
        private static readonly string[] FileExts = { ".txt", ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".csv", ".zip", ".rar", ".7z" };

        /// <summary>
        /// 上传文件的扩展名，不在允许之列时抛出异常
        /// </summary>
        private static string GetUploadExt(string fileName, string[] allowed)
        {
            string ext = Path.GetExtension(fileName);
            // A name without an extension yields an empty string, which is not listed and throws.
            // Matching ignores case, but the returned extension keeps the client's case, so
            // photo.JPG is saved with .JPG.
            if (Array.IndexOf(allowed, ext.ToLowerInvariant()) < 0) throw new ArgumentException("ext");
            return ext;
        }

        /// <summary>
        /// 保存文件
        /// </summary>
        private void SaveFile(string dic)
        {
            try
            {
                // An invalid dic throws here and ends in the catch below, which writes the error
                // JSON.
                string dirPath = GetUploadDir(dic);
                string newFileName = string.Empty;
                HttpFileCollection uploadFiles = HttpContext.Current.Request.Files;
                if (!Directory.Exists(dirPath)) Directory.CreateDirectory(dirPath);
                // Only the first posted file is handled. With no file the index throws, and the
                // error JSON is returned.
                string ext = GetUploadExt(uploadFiles[0].FileName, FileExts);
                // The client's file name is discarded: the file is stored as the 32 hex digits of
                // a new GUID plus the checked extension.
                newFileName = System.Guid.NewGuid().ToString().Replace("-", "") + ext;
                string filePath = dirPath + newFileName;
                uploadFiles[0].SaveAs(filePath);
                // id holds only the new file name, so the caller combines it with its own dic to
                // build a path.
                string result = "{\"jsonrpc\" : \"2.0\", \"result\" : \"success\", \"id\" : \"" + newFileName + "\"}";
                HttpContext.Current.Response.Write(result);
            }
            catch (Exception ex)
            {
                Common.Define.LogHelper.ErrorLog(GetType(), ex);
                string result = "{\"jsonrpc\" : \"2.0\", \"result\" : \"error\"}";
                HttpContext.Current.Response.Write(result);
            }
        }

        /// <summary>
        /// 保存视频
        /// </summary>
        private void SaveVideo(string dic)
        {
            try
            {
                // Same steps as SaveFile, but checked against the video extension list.
                string dirPath = GetUploadDir(dic);
                string newFileName = string.Empty;
                HttpFileCollection uploadFiles = HttpContext.Current.Request.Files;
                if (!Directory.Exists(dirPath)) Directory.CreateDirectory(dirPath);
                string ext = GetUploadExt(uploadFiles[0].FileName, VideoExts);
                newFileName = System.Guid.NewGuid().ToString().Replace("-", "") + ext;
                string filePath = dirPath + newFileName;
                uploadFiles[0].SaveAs(filePath);
                string result = "{\"jsonrpc\" : \"2.0\", \"result\" : \"success\", \"id\" : \"" + newFileName + "\"}";
                HttpContext.Current.Response.Write(result);
            }
            catch (Exception ex)
            {
                Common.Define.LogHelper.ErrorLog(GetType(), ex);
                string result = "{\"jsonrpc\" : \"2.0\", \"result\" : \"error\"}";
                HttpContext.Current.Response.Write(result);
            }
        }
        /// <summary>
        /// 保存图片
        /// </summary>
        private void SavePic(string dic)
        {
            try
            {
                // Same steps as SaveFile, but checked against the picture extension list.
                string dirPath = GetUploadDir(dic);
                string newFileName = string.Empty;
                HttpFileCollection uploadFiles = HttpContext.Current.Request.Files;
                if (!Directory.Exists(dirPath)) Directory.CreateDirectory(dirPath);
                string ext = GetUploadExt(uploadFiles[0].FileName, PicExts);
                newFileName = System.Guid.NewGuid().ToString().Replace("-", "") + ext;
                string filePath = dirPath + newFileName;
                uploadFiles[0].SaveAs(filePath);
                string result = "{\"jsonrpc\" : \"2.0\", \"result\" : \"success\", \"id\" : \"" + newFileName + "\"}";
                HttpContext.Current.Response.Write(result);
            }
            catch (Exception ex)
            {
                Common.Define.LogHelper.ErrorLog(GetType(), ex);
                string result = "{\"jsonrpc\" : \"2.0\", \"result\" : \"error\"}";
                HttpContext.Current.Response.Write(result);
            }
        }

        /// <summary>
        /// 保存缩微图片（保持原有比例）
        /// </summary>
        private void SavePicm(string dic,int maxWidth)
        {
            try
            {
                string dirPath = GetUploadDir(dic);
                string newFileName = string.Empty;
                HttpFileCollection uploadFiles = HttpContext.Current.Request.Files;
                if (!Directory.Exists(dirPath)) Directory.CreateDirectory(dirPath);
                string ext = GetUploadExt(uploadFiles[0].FileName, PicExts);
                newFileName = System.Guid.NewGuid().ToString().Replace("-", "") + ext;
                string filePath = dirPath + newFileName;
                // The full-size original is saved first under the GUID name and stays there; the
                // thumbnail is written next to it with an m prefix.
                uploadFiles[0].SaveAs(filePath);
                //生成缩微图
                System.Drawing.Image image = System.Drawing.Image.FromFile(filePath);
                // The height keeps the source ratio at the requested width. For example, an
                // 800x600 image with maxWidth 200 gives 600/800*200 = 150.
                int iHeight = Convert.ToInt32((double)image.Height / (double)image.Width * maxWidth);
                System.Drawing.Bitmap bmpOut = SizeImageWithOldPercent(image, maxWidth, iHeight);
                // The thumbnail is written in the original's format, taken from RawFormat.
                bmpOut.Save(dirPath + "m" + newFileName, image.RawFormat);
                image.Dispose();
                bmpOut.Dispose();
                // id names the thumbnail, not the original.
                string result = "{\"jsonrpc\" : \"2.0\", \"result\" : \"success\", \"id\" : \"m" + newFileName + "\"}";
                HttpContext.Current.Response.Write(result);
            }
            catch (Exception ex)
            {
                Common.Define.LogHelper.ErrorLog(GetType(), ex);
                string result = "{\"jsonrpc\" : \"2.0\", \"result\" : \"error\"}";
                HttpContext.Current.Response.Write(result);
            }
        }

        #region 缩略图
        /// <summary>
        /// base64Code字符串转换成图片，并保存至指定目录
        /// </summary>
        /// <param name="dic">保存的图片目录</param>
        /// <param name="source">base64Code字符串</param>
        /// <returns></returns>
        public static string Base64ToImage(string dic, string source)//GIF|BMP|JPG|JPEG|PNG 
        {
            try
            {

                DateTime dt = DateTime.Now;
                string dirPath = "~/upload/" + dic + "/";
                // The name is the current time down to ten-thousandths of a second; the suffix is
                // added once the image format is known.
                string newFileName = dt.ToString("yyyyMMddhhmmssffff");
                string physicalDir = GetUploadDir(dic);
                // Drops a data-URL prefix up to the first comma. With no comma, IndexOf gives -1
                // and the whole string is kept.
                source = source.Substring(source.IndexOf(',') + 1);//去掉base64编码的元数据
                // Spaces become + because form decoding turns + into spaces; % signs and stray
                // commas are removed.
                source = source.Trim().Replace("%", "").Replace(",", "").Replace(" ", "+");
                if (source.Length % 4 > 0)
                {
                    // Pads with = up to a multiple of 4 so FromBase64String accepts the string.
                    // For example, length 10 is padded to 12.
                    source = source.PadRight(source.Length + 4 - source.Length % 4, '=');
                }
                byte[] arr = Convert.FromBase64String(source.Trim('\0'));
                MemoryStream ms = new MemoryStream(arr);
                try
                {
                    // Building a Bitmap fails for data that is not an image, and the outer catch
                    // turns that into a null result.
                    Bitmap bmp = new Bitmap(ms);
                    if (!Directory.Exists(physicalDir))
                    {
                        Directory.CreateDirectory(physicalDir);
                    }
                    // A second Image is read from the same stream only to learn the encoded
                    // format.
                    Image img = Image.FromStream(ms);
                    var suffix = GetImageSuffix(img);
                    newFileName = newFileName + "." + suffix;
                    System.Drawing.Imaging.ImageFormat imageFormat = System.Drawing.Imaging.ImageFormat.Png;
                    // Formats this switch does not map, such as icon or an empty suffix, keep the
                    // Png default while the file name keeps that suffix.
                    switch (suffix)//格式化图片格式
                    {
                        case "jpg":
                            imageFormat = System.Drawing.Imaging.ImageFormat.Jpeg;
                            break;
                        case "png":
                            imageFormat = System.Drawing.Imaging.ImageFormat.Png;
                            break;
                        case "gif":
                            imageFormat = System.Drawing.Imaging.ImageFormat.Gif;
                            break;
                        case "bmp":
                            imageFormat = System.Drawing.Imaging.ImageFormat.Bmp;
                            break;
                        default:
                            break;
                    }
                    bmp.Save(physicalDir + newFileName, imageFormat);//保存图片
                    bmp.Dispose();
                    img.Dispose();
                    ms.Close();
                    // Splitting on ~ turns ~/upload/dic/ into /upload/dic/, so the result is a
                    // site-relative path to the saved file.
                    return dirPath.Split('~')[1] + newFileName;
                }
                finally
                {
                    if (ms != null)
                    {//释放当前MemoryStrea对象（不能创建，否则将返回无法读取图片）
                        ms.Dispose();
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure, from an invalid dic to undecodable data, is logged and reported as
                // null.
                Common.Define.LogHelper.ErrorLog(typeof(upload), ex);
                return null;
            }
        }
        /// <summary>
        /// 获取图片格式
        /// </summary>
        /// <param name="image">图片文件</param>
        /// <returns>图片格式</returns>
        public static string GetImageSuffix(Image image)
        {
            String key = "";
            // Compares the decoded image's format GUID against each known format. The GUIDs
            // differ, so at most one branch sets key, and an unknown format returns an empty
            // string.
            if (System.Drawing.Imaging.ImageFormat.Png.Guid.Equals(image.RawFormat.Guid))
            {
                key = ("png");
            }
            if (System.Drawing.Imaging.ImageFormat.Jpeg.Guid.Equals(image.RawFormat.Guid))
            {
                key = ("jpg");
            }
            if (System.Drawing.Imaging.ImageFormat.Bmp.Guid.Equals(image.RawFormat.Guid))
            {
                key = ("bmp");
            }
            if (System.Drawing.Imaging.ImageFormat.Gif.Guid.Equals(image.RawFormat.Guid))
            {
                key = ("gif");
            }
            if (System.Drawing.Imaging.ImageFormat.Icon.Guid.Equals(image.RawFormat.Guid))
            {
                key = ("icon");
            }

            return key;
        }



        /// <summary>
        /// base64Code字符串转换成图片，并保存至指定目录，保存的图片格式为jpg
        /// </summary>
        /// <param name="dic">保存的图片目录</param>
        /// <param name="source">base64Code字符串</param>
        /// <returns></returns>
        public static string SaveBase64Image(string dic, string source)
        {
            try
            {
                DateTime dt = DateTime.Now;
                string dirPath = "~/upload/" + dic + "/";
                // Unlike Base64ToImage, the name always ends in .jpg and the image is always
                // re-encoded as JPEG.
                string newFileName = dt.ToString("yyyyMMddhhmmssffff") + ".jpg";
                string physicalDir = GetUploadDir(dic);
                // The base64 clean-up and padding below match Base64ToImage step for step.
                source = source.Substring(source.IndexOf(',') + 1);//去掉base64编码的元数据
                source = source.Trim().Replace("%", "").Replace(",", "").Replace(" ", "+");
                if (source.Length % 4 > 0)
                {
                    source = source.PadRight(source.Length + 4 - source.Length % 4, '=');
                }
                byte[] arr = Convert.FromBase64String(source.Trim('\0'));
                MemoryStream ms = new MemoryStream(arr);
                try
                {
                    Bitmap bmp = new Bitmap(ms);
                    if (!Directory.Exists(physicalDir))
                    {
                        Directory.CreateDirectory(physicalDir);
                    }
                    // The decoded image is redrawn onto a new bitmap of the same size, and that
                    // copy is what gets saved.
                    Bitmap attmCompress = new Bitmap(bmp, bmp.Width, bmp.Height);//无损压缩 
                    Graphics draw = Graphics.FromImage(attmCompress);
                    draw.DrawImage(bmp, 0, 0);
                    draw.Dispose();
                    attmCompress.Save(physicalDir + newFileName, System.Drawing.Imaging.ImageFormat.Jpeg);//保存图片
                    attmCompress.Dispose();
                    bmp.Dispose();
                    ms.Close();
                    // Returns the same /upload/dic/ relative path form as Base64ToImage, or null
                    // from the catch.
                    return dirPath.Split('~')[1] + newFileName;
                }
                finally
                {
                    if (ms != null)
                    {//释放当前MemoryStrea对象（不能创建，否则将返回无法读取图片）
                        ms.Dispose();
                    }
                }

            }
            catch (Exception ex)
            {
                Common.Define.LogHelper.ErrorLog(typeof(upload), ex);
                return null;
            }
        }
        /// <summary>
        /// 获取image文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private System.Drawing.Image GetImage(string path)
        {
            //网络地址
            if (path.StartsWith("http"))
            {
                // Any path starting with http, including https, is fetched with a 10 second
                // timeout and decoded straight from the response stream.
                System.Net.WebRequest webRequest = System.Net.WebRequest.Create(path);
                webRequest.Timeout = 10000;
                System.Net.HttpWebResponse httpWebResponse = (System.Net.HttpWebResponse)webRequest.GetResponse();
                System.IO.Stream sm = httpWebResponse.GetResponseStream();
                return System.Drawing.Image.FromStream(sm);
            }
            else//本地地址
            {
                // Any other path is read as a local file.
                return System.Drawing.Image.FromFile(path);
            }
        }

        /// <summary>
        /// 生成缩微图
        /// </summary>
        /// <param name="fileName">原图Name</param>
        /// <param name="smallPath">原图的地址</param>
        /// <param name="width">生成的宽度</param>
        /// <param name="height">生成的高度</param>
        private void CreateThumbnailImage(string fileName, string smallPath, int width, int height)
        {
            string newFileName = "m" + fileName;
            // The source is read from smallPath plus fileName, and the thumbnail is saved beside
            // it with an m prefix at exactly width by height.
            System.Drawing.Image image = System.Drawing.Image.FromFile(smallPath + fileName);
            System.Drawing.Image.GetThumbnailImageAbort myCallback = new System.Drawing.Image.GetThumbnailImageAbort(this.callBack);
            System.Drawing.Image bitmap;
            // GetThumbnailImage requires an abort delegate, which callBack fills; new IntPtr()
            // supplies the zero callbackData value.
            bitmap = image.GetThumbnailImage(width, height, myCallback, new System.IntPtr());
            bitmap.Save(smallPath + newFileName);
            image.Dispose();
            bitmap.Dispose();
        }

        private bool callBack()
        {
            return true;
        }


        /// <summary>
        /// 给图片添加文字
        /// </summary>
        /// <param name="image">图片</param>
        /// <param name="strAdd">添加的文字内容</param>
        /// <param name="newFileName">生成的加入文字后的图片地址</param>
        /// <param name="fontSize">文字大小</param>
        private void AddInfo(System.Drawing.Image image, string strAdd, string newFileName, int fontSize)
        {
            Bitmap temBitmap = new Bitmap(image);
            Graphics temGraph = Graphics.FromImage(temBitmap);
            // The text is drawn in red, 80 pixels left of the horizontal center and 30 pixels
            // above the bottom edge. For example, on a 400x300 image it starts at (120, 270).
            temGraph.DrawString(strAdd, new System.Drawing.Font("宋体", fontSize), new SolidBrush(System.Drawing.Color.Red), image.Width / 2 - 80, image.Height - 30); ;
            // newFileName is a virtual path mapped to disk, and the output is always GIF.
            temBitmap.Save(HttpContext.Current.Server.MapPath(newFileName), System.Drawing.Imaging.ImageFormat.Gif);
        }

        /// <summary>
        /// 保持长宽比例缩放图片,不会变形
        /// </summary>
        /// <param name="srcImage">原始Bitmap</param>
        /// <param name="iWidth">缩放后的宽度</param>
        /// <param name="iHeight">缩放后的高度</param>
        /// <returns></returns>
        public Bitmap SizeImageWithOldPercent(Image srcImage, int iWidth, int iHeight)
        {
            try
            {
                int popwidth = srcImage.Width;
                int popheight = srcImage.Height;
                int startX = 0;
                int startY = 0;

                double percent = 1;

                // percent is the target aspect ratio divided by the source ratio. When the two
                // match, as when SavePicm derives the height from the source ratio, percent is at
                // or near 1 and the source is kept whole.
                percent = ((double)iWidth / (double)iHeight) * ((double)srcImage.Height / (double)srcImage.Width);

                // Only one dimension is ever reduced; the other keeps the source size.
                if (percent > 1)
                {
                    popwidth = int.Parse(Math.Round(srcImage.Width / percent).ToString());
                }
                else if (percent < 1)
                {
                    popheight = int.Parse(Math.Round(srcImage.Height * percent).ToString());
                }

                // The reduced dimension is centered by offsetting it by half of the removed
                // pixels.
                if (popwidth != srcImage.Width)
                {
                    startX = Math.Abs(int.Parse(Math.Round(((double)srcImage.Width - (double)popwidth) / 2).ToString()));
                }
                else if (popheight != srcImage.Height)
                {
                    startY = Math.Abs(int.Parse(Math.Round(((double)srcImage.Height - (double)popheight) / 2).ToString()));
                }

                Bitmap pdat = CutImage(srcImage, startX, startY, popwidth, popheight);
                Bitmap scaleImg = new Bitmap(iWidth, iHeight);

                Graphics gs = Graphics.FromImage(scaleImg);
                gs.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;
                // The cropped part is stretched to fill exactly iWidth by iHeight.
                gs.DrawImage(pdat, new System.Drawing.Rectangle(0, 0, iWidth, iHeight), new System.Drawing.Rectangle(0, 0, pdat.Width, pdat.Height), GraphicsUnit.Pixel);
                gs.Dispose();
                pdat.Dispose();
                return scaleImg;
            }
            catch (Exception)
            {
                // Any drawing failure gives null, including a null from CutImage or a zero target
                // size.
                return null;
            }
        }

        /// <summary>
        /// 截图
        /// </summary>
        /// <param name="b">原始Bitmap对象</param>
        /// <param name="StartX">起始X坐标</param>
        /// <param name="StartY">起始Y坐标</param>
        /// <param name="iWidth">宽度</param>
        /// <param name="iHeight">高度</param>
        /// <returns></returns>
        public Bitmap CutImage(Image b, int StartX, int StartY, int iWidth, int iHeight)
        {
            if (b == null)
            {
                return null;
            }
            int w = b.Width;
            int h = b.Height;
            // A start point outside the image gives null.
            if (StartX >= w || StartY >= h)
            {
                return null;
            }
            // The requested size is clipped to fit inside the image. For example, with w 100 and
            // StartX 30, an iWidth of 80 becomes 70.
            if (StartX + iWidth > w)
            {
                iWidth = w - StartX;
            }
            if (StartY + iHeight > h)
            {
                iHeight = h - StartY;
            }

            try
            {
                Bitmap bmpOut = new Bitmap(iWidth, iHeight);
                Graphics g = Graphics.FromImage(bmpOut);
                g.DrawImage(b, new Rectangle(0, 0, iWidth, iHeight), new Rectangle(StartX, StartY, iWidth, iHeight), GraphicsUnit.Pixel);
                g.Dispose();
                return bmpOut;
            }
            catch
            {
                // Failures while creating or drawing the new bitmap also give null.
                return null;
            }


        }
        #endregion
        public bool IsReusable
        {
            get
            {
                // Returning false tells ASP.NET to create a new handler instance for each request.
                return false;
            }
        }
    }
}
