// Stand-in for the hosted viewer, which does not exist here. A drawing is a text file, one sheet a
// line: its width and height. Printing writes one line a sheet to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace EModelView
{
    public enum EMVPrintOrientation { EMVPrintOrientation_Portrait, EMVPrintOrientation_Landscape }

    public enum EMVPrintType { EMVPrintType_PrintAll }

    public interface IEModelViewControl
    {
        string FileName { get; }
        double SheetWidth { get; }
        double SheetHeight { get; }
        void OpenDoc(string FileName);
        void CloseActiveDoc(string FileName);
        void SetPageSetupOptions(EMVPrintOrientation Orientation, int PaperSize, double PaperLength, double PaperWidth,
            int Copies, int Source, string Printer, double TopMargin, double BottomMargin, double LeftMargin, double RightMargin);
        void Print4(bool ShowDialog, string PrintJobName, bool Option1, bool Option2, bool Color, EMVPrintType PrintType,
            double Scale, int OffsetX, int OffsetY, bool PrintAll, int PageFirst, int PageLast);
    }

    public class EModelViewControl : IEModelViewControl
    {
        public event Action<string> OnFinishedLoadingDocument, OnFinishedPrintingDocument, OnFailedPrintingDocument;
        public event Action<string, int, string> OnFailedLoadingDocument;

        private readonly Control host;
        private readonly List<double[]> sheets = new List<double[]>();
        private EMVPrintOrientation orientation;
        private int paperSize;
        private string printer;

        public EModelViewControl(Control host)
        {
            this.host = host;
        }

        public string FileName { get; private set; }
        public double SheetWidth { get { return this.sheets[0][0]; } }
        public double SheetHeight { get { return this.sheets[0][1]; } }

        // Events are raised on the UI thread after the call that caused them has returned.
        private void Raise(Action raise)
        {
            this.host.BeginInvoke(raise);
        }

        public void OpenDoc(string FileName)
        {
            this.FileName = FileName;
            this.sheets.Clear();
            try
            {
                foreach (string line in File.ReadAllLines(FileName))
                {
                    string[] size = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (size.Length > 0)
                        this.sheets.Add(new[] { double.Parse(size[0]), double.Parse(size[1]) });
                }
            }
            catch
            {
                this.sheets.Clear();
            }
            if (this.sheets.Count == 0)
                this.Raise(() => this.OnFailedLoadingDocument(FileName, 1, "No sheet could be read"));
            else
                this.Raise(() => this.OnFinishedLoadingDocument(FileName));
        }

        public void CloseActiveDoc(string FileName)
        {
            this.sheets.Clear();
        }

        public void SetPageSetupOptions(EMVPrintOrientation Orientation, int PaperSize, double PaperLength, double PaperWidth,
            int Copies, int Source, string Printer, double TopMargin, double BottomMargin, double LeftMargin, double RightMargin)
        {
            this.orientation = Orientation;
            this.paperSize = PaperSize;
            this.printer = Printer;
        }

        public void Print4(bool ShowDialog, string PrintJobName, bool Option1, bool Option2, bool Color, EMVPrintType PrintType,
            double Scale, int OffsetX, int OffsetY, bool PrintAll, int PageFirst, int PageLast)
        {
            if (PrintAll)
            {
                PageFirst = 1;
                PageLast = this.sheets.Count;
            }
            if (Math.Min(PageFirst, PageLast) < 1 || Math.Max(PageFirst, PageLast) > this.sheets.Count)
            {
                this.Raise(() => this.OnFailedPrintingDocument(PrintJobName));
                return;
            }
            // Like a print job, the sheets go out after this call has returned; then the job finishes.
            this.Raise(() =>
            {
                for (int page = PageFirst; page <= PageLast; ++page)
                    Console.WriteLine("{0}: sheet {1} {2}x{3} on {4}, {5}, paper {6}, {7}", PrintJobName, page,
                        this.sheets[page - 1][0], this.sheets[page - 1][1], this.printer, this.orientation, this.paperSize,
                        Color ? "colour" : "grayscale");
                this.OnFinishedPrintingDocument(PrintJobName);
            });
        }
    }
}

namespace eDrawingHostControl
{
    // Stand-in for the viewer's host control: a blank control that holds the viewer object.
    public class eDrawingControl : UserControl
    {
        public eDrawingControl()
        {
            this.eDrawingControlWrapper = new EModelView.EModelViewControl(this);
        }

        public short EnableFeatures { get; set; }
        public EModelView.EModelViewControl eDrawingControlWrapper { get; private set; }
    }
}
