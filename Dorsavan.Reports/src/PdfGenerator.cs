using System.IO;
using System.Text;
using System.util;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;

namespace Talderia.Dorsavan.Reports
{
    /// <summary>
    /// Turns an HTML file into a PDF with iTextSharp's simple HTML parser (text, headings, tables,
    /// images; no style sheet). Images are read relative to the HTML file's folder; one that is
    /// not there prints as a blank dot.
    /// </summary>
    public class PdfGenerator
    {
        public void GeneratePdfFromFile(string htmlFile, string pdfFile)
        {
            string html = File.ReadAllText(htmlFile, Encoding.UTF8);

            NullValueDictionary<string, object> props = new NullValueDictionary<string, object>();
            props.Add("img_provider", new ImageProvider(Path.GetDirectoryName(Path.GetFullPath(htmlFile))));

            using (FileStream stream = new FileStream(pdfFile, FileMode.Create))
            {
                Document document = new Document(PageSize.A4);
                PdfWriter.GetInstance(document, stream);
                document.Open();
                foreach (IElement element in HtmlWorker.ParseToList(new StringReader(html), new StyleSheet(), props))
                {
                    document.Add(element);
                }
                document.Close();
            }
        }

        private class ImageProvider : IImageProvider
        {
            private readonly string _folder;

            public ImageProvider(string folder)
            {
                _folder = folder;
            }

            public Image GetImage(string src, INullValueDictionary<string, string> h, ChainedProperties cprops, IDocListener doc)
            {
                string file = Path.Combine(_folder, src.Replace('/', Path.DirectorySeparatorChar));
                if (File.Exists(file))
                {
                    return Image.GetInstance(file);
                }
                return Image.GetInstance(1, 1, 3, 8, new byte[] { 255, 255, 255 });
            }
        }
    }
}
