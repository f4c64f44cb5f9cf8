using System;
using System.Drawing.Imaging;
using System.IO;
using Newtonsoft.Json.Linq;

namespace SoldaTro.Example
{
    class Program
    {
        /// <summary>
        /// Renders the label layout file named on the command line to label-N.png, one a data row.
        /// </summary>
        static void Main(string[] args)
        {
            var labels = DrawingLabel.LabelRender(JObject.Parse(File.ReadAllText(args[0])));
            for (int i = 0; i < labels.Count; i++)
            {
                string name = "label-" + i + ".png";
                labels[i].Save(name, ImageFormat.Png);
                Console.WriteLine(name);
            }
        }
    }
}
