using System.Drawing;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using NPOI.Util;

namespace MelsaVex.Util
{
    /// <summary>
    /// 要导出表格的列的配置
    /// </summary>
    public class ColumnModel
    {
        /// <summary>
        /// 对应数据表中的列名
        /// </summary>
        public string Column { get; set; }

        /// <summary>
        /// 该列在excel表格中的列名
        /// </summary>
        public string ExcelColumn { get; set; }

        /// <summary>
        /// 列宽度
        /// </summary>
        public int Width { get; set; }



        /// <summary>
        /// 列字体颜色
        /// </summary>
        public Color ForeColor { get; set; }

        /// <summary>
        /// 列背景颜色
        /// </summary>
        public Color Background { get; set; }

        /// <summary>
        /// 列字体类型
        /// </summary>
        public string Font { get; set; }

        /// <summary>
        /// 列字体大小
        /// </summary>
        public short Point { get; set; }

        /// <summary>
        /// 列对齐方式(General,Right,Left,Center)
        /// </summary>
        public string Alignment { get; set; }
    }

    /// <summary>
    /// Addresses one cell of a template sheet by row and column index and holds the text to write
    /// there. The code here sets no base for the indexes, so whether they start at zero or one
    /// rests on whoever fills the cell.
    /// </summary>
    public class TemplateDataModel
    {
        /// <summary>
        /// 行
        /// </summary>
        public int row { get; set; }

        /// <summary>
        /// 列
        /// </summary>
        public int cell { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        public string value { get; set; }
    }
}
