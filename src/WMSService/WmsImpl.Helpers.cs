/*
 * Provides WmsImpl utilities that share no state with each other. They cover a status-name table
 * for wh_InBox, Base64 image decoding, proportional downscaling through System.Drawing, the
 * configured PDA upload URL prefix, and a day difference from today. Only the upload-path lookup
 * touches the data layer, logging through InLog when the setting is missing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace WMSService
{
    /// <summary>
    /// 公用辅助: 图片处理、PDA上传路径、日期差、装箱状态
    /// </summary>
    public partial class WmsImpl
    {
        /// <summary>
        /// 装箱表wh_InBox的状态及其名称: 0 装箱中(已扫描未装箱), 1 已装箱, 2 已收货
        /// </summary>
        public static readonly Dictionary<string, string> InBox_StatusList = new Dictionary<string, string>
        {
            { "0", "装箱中" },
            { "1", "已装箱" },
            { "2", "已收货" }
        };

        /// <summary>
        /// Base64字符串转换为图片
        /// </summary>
        /// <param name="base64String">图片的Base64字符串</param>
        public Bitmap GetImageFromBase64(string base64String)
        {
            // Throws FormatException for invalid Base64, and the Bitmap constructor throws when
            // the bytes are not an image; neither is caught.
            byte[] bytes = Convert.FromBase64String(base64String);
            // GDI+ 在图片的整个生命周期内都要读取该流, 所以流不在此关闭
            MemoryStream ms = new MemoryStream(bytes);
            return new Bitmap(ms);
        }

        /// <summary>
        /// 按比例缩小图片, 使其不超过 width x height (小图不放大), 返回缩小后图片的Base64字符串(格式同原图)
        /// </summary>
        /// <param name="bytes">原图字节流</param>
        /// <param name="width">最大宽度</param>
        /// <param name="height">最大高度</param>
        public string CutImage(byte[] bytes, int width, int height)
        {
            using (MemoryStream ms = new MemoryStream(bytes))
            using (Image source = Image.FromStream(ms))
            {
                // Picks the smaller of the two ratios, capped at 1. Example: 800x600 into 400x400
                // gives min(0.5, 0.667) = 0.5, so the result is 400x300; a 200x100 source keeps
                // scale 1 and its original size.
                double scale = Math.Min(1.0, Math.Min((double)width / source.Width, (double)height / source.Height));
                // Truncation can reach 0 for very thin images, so each side is kept to at least 1
                // pixel.
                int newWidth = Math.Max(1, (int)(source.Width * scale));
                int newHeight = Math.Max(1, (int)(source.Height * scale));
                using (Bitmap target = new Bitmap(newWidth, newHeight))
                {
                    using (Graphics g = Graphics.FromImage(target))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(source, 0, 0, newWidth, newHeight);
                    }
                    using (MemoryStream output = new MemoryStream())
                    {
                        // Re-encodes with the source's format, so a JPEG stays a JPEG.
                        target.Save(output, source.RawFormat);
                        return Convert.ToBase64String(output.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// 获取PDA上传图片的访问地址前缀(Web.config appSettings 的 PDAUpLoadUrl, 对应站点的 ~/upload/ 目录, 以"/"结尾)
        /// [0] "0" 成功, [1] 地址前缀(其后接 img_o/、img_m/ 与文件名); [0] "-1" 未配置, [1] 原因
        /// </summary>
        /// <param name="userID">操作用户</param>
        /// <param name="DBNo">数据库编号</param>
        public string[] GetPDAUpLoadFliePath(string userID, string DBNo)
        {
            string[] result = new string[2];
            string path = ConfigurationManager.AppSettings["PDAUpLoadUrl"];
            // A missing setting and an empty one are treated the same way.
            if (string.IsNullOrEmpty(path))
            {
                result[0] = "-1";
                result[1] = "未配置PDA上传文件路径";
                InLog("获取PDA上传文件路径失败", "Web.config的appSettings中没有PDAUpLoadUrl", userID, DBNo);
                return result;
            }
            result[0] = "0";
            result[1] = path;
            return result;
        }

        /// <summary>
        /// 当天与指定日期相差的天数, 指定日期晚于当天时为负数
        /// </summary>
        /// <param name="date">日期</param>
        public int GetDateDiff(string date)
        {
            // Both sides are reduced to midnight, so the time of day is ignored; for example, a
            // date two days ahead gives -2. Parsing uses the current culture and throws on text it
            // cannot parse.
            return (DateTime.Today - Convert.ToDateTime(date).Date).Days;
        }
    }
}
