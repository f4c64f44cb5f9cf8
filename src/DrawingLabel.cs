/*
 * Turns a JSON label description into one bitmap per data row. The object carries a scale s, a
 * width w and height h that are multiplied by s, an element array e, and a data object d in which
 * each element reads the property named by its index. The number of rows is the longest value
 * array in d, with a plain value counting as one row. For each row a fresh DrawingBoard draws
 * every element at its scaled position using that row's value, and the resulting bitmap is
 * collected.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace SoldaTro
{
    public class DrawingLabel
    {
        /// <summary>
        /// 标签渲染
        /// </summary>
        public static List<Bitmap> LabelRender(JObject printProperty)
        {
            List<Bitmap> result = new List<Bitmap>();
            int scale = (int)printProperty["s"];
            RenderProperty renderProperty = new RenderProperty()
            {
                width = scale * (int)printProperty["w"],
                height = scale * (int)printProperty["h"],
                scale = scale,
                elements = (JArray)printProperty["e"],
                data = printProperty["d"]
            };
            //最大数据
            System.Data.DataTable data = new System.Data.DataTable();
            int maxLength = 0;
            foreach (JProperty item in renderProperty.data)// 列数据循环
            {
                
                data.Columns.Add(item.Name);  //添加一列
                int count = 1;
                try
                {
                    // A value that is not an array makes this cast throw and counts as one row;
                    // for example d = {"0":["A","B","C"],"1":"X"} gives maxLength 3.
                    count = ((JArray)item.Value).Count;
                }
                catch (Exception)
                {
                    count = 1;
                }
                maxLength = count > maxLength ? count : maxLength;
            }
            for (int i = 0; i < maxLength; i++) // 行数据循环
            {
                //初始化画板
                DrawingBoard board = new DrawingBoard(new Size(renderProperty.width, renderProperty.height));
                Console.WriteLine("初始化完成");
                // elementIndex ties each element to the data property at the same position, so
                // element 0 reads d["0"] and element 1 reads d["1"].
                int elementIndex = -1;
                //渲染元素
                foreach (JObject element in renderProperty.elements)
                {
                    elementIndex += 1;
                    var position = new Point(
                        scale * (int)element["l"],
                        scale * (int)element["t"]
                        );
                    var angle = (int)element["a"];
                    var column = renderProperty.data[elementIndex.ToString()];
                    // A single value is wrapped into a one-item array so both shapes can be read
                    // the same way; in the example above element 1 prints X on all three rows.
                    var value = GetCurrentDataValue(column as JArray ?? new JArray(column), i);
                    switch (element["type"].ToString())
                    {
                        case "text":
                            //文本渲染
                            var size = new Size(
                                renderProperty.width - position.X,
                                scale * (int)element["h"]
                                );
                            FontStyle fontStyle = FontStyle.Regular;

                            if(element.ContainsKey("b") ? (bool)element["b"] : false)
                            {
                                fontStyle = fontStyle | FontStyle.Bold;
                            }
                            if (element.ContainsKey("it") ? (bool)element["it"] : false)
                            {
                                fontStyle = fontStyle | FontStyle.Italic;
                            }
                            // The font family defaults to 宋体 when ff is absent; the size is fs
                            // times 0.65 and is not multiplied by scale, unlike the positions and
                            // sizes.
                            var font = new Font(element.ContainsKey("ff") ? element["ff"].ToString() : "宋体", (float)((float)element["fs"] * 0.65), fontStyle);
                            board.drawText(value, position, size, font, angle);
                            font.Dispose();
                            break;
                        case "line":
                            // The line length w is scaled but the stroke thickness s is passed
                            // unscaled, and every line is drawn solid.
                            board.drawLine(position, scale * (int)element["w"], (int)element["s"], angle, DashStyle.Solid);
                            break;
                        case "barcode":
                            //条码渲染
                            board.drawBarcode(value, element["et"].ToString(), position, new Size(scale * (int)element["w"], scale * (int)element["h"]), angle);
                            break;
                        default:
                            break;
                    }
                }
                Console.WriteLine("条码绘制完成");
                //导出内存数据
                Console.WriteLine("导出完成");
                // The bitmap added here stays intact because cleanBoard gives the board a new
                // bitmap instead of clearing this one.
                result.Add(board.getBitmap());
                board.cleanBoard();
            }

            return result;
        }

        /// <summary>
        /// Holds the top-level fields, with width and height already multiplied by scale.
        /// </summary>
        private class RenderProperty
        {
            public int width;
            public int height;
            public int scale;
            public JArray elements;
            public JToken data;
        }

        /// <summary>
        /// Rows past the end of a column repeat its first value, so for ["A","B"] position 2
        /// returns "A"; an empty array, or any conversion that throws, yields an empty string.
        /// </summary>
        private static string GetCurrentDataValue(JArray dataList, int position)
        {
            try
            {
                if (position + 1 > dataList.Count)
                {
                    return dataList[0].ToString();
                }
                return dataList[position].ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
