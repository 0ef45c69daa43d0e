/*
 * Prints one drawing through an eDrawings control, driven only by command-line arguments, and then
 * ends the process with an exit code. Form1_Load reads the arguments into fields, subscribes to
 * the control's load and print events and opens the document. The finished-loading event starts
 * PrintDrawing, and each finished-printing event either starts the next copy or closes the
 * document and exits. Load failures, print failures and exceptions in Form1_Load or PrintDrawing
 * end the process through CloseApp with exit code 1. PagesRangeType parses the page list, and
 * counters on the form track progress across copies and ranges.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using EModelView;
using eDrawingHostControl;

namespace eDrawingsX64Helper
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Win32 ExitProcess ends the calling process at once, so no statement after a CloseApp
        /// call ever runs.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern void ExitProcess(UInt32 uExitCode);

        /// <summary>
        /// Skips logging while the path is "*" or "no". It opens and closes the file for each
        /// message, writes UTF-16, and ignores write errors so logging cannot stop a print.
        /// </summary>
        private void MsgToLog(string msg)
        {
            if (this.sLogFilePath == "*" || this.sLogFilePath == "no")
                return;
            bool append = File.Exists(this.sLogFilePath);
            try
            {
                using (StreamWriter sw = new StreamWriter(this.sLogFilePath, append, Encoding.Unicode))
                {
                    sw.WriteLine("<span>{0}</span>", msg);
                }
            }
            catch
            {

            }
        }

        private void CloseApp(UInt32 uSuccess, string sErr)
        {
            MsgToLog("CloseApp("+sErr+")");
            // 1 means success and exits with 0, anything else exits with 1.
            if(uSuccess==1u)
                ExitProcess(0u);
            ExitProcess(1u);
        }
        /// <summary>
        /// Filled from command-line arguments 1 and 2 in Form1_Load.
        /// </summary>
        string sFileToPrint, sPrinterName;
        PagesRangeType PagesRange = new PagesRangeType();
        bool bAutoOrientation = true, bGrayscaleMode = false;
        /// <summary>
        /// nPrintedCopyes counts finished copies; nCopyesToPrint comes from argument 6.
        /// </summary>
        int nPrintedCopyes = 0, nCopyesToPrint;
        /// <summary>
        /// Counts finished print jobs across all copies and is never reset, so the handler's modulo
        /// test can tell when a whole copy is done.
        /// </summary>
        int nPrintedRanges = 0;
        /// <summary>
        /// "no" keeps logging off until argument 7 is read. If there are fewer than eight
        /// arguments, reading it throws, so that failure is not logged.
        /// </summary>
        string sLogFilePath = "no";

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Argument 0 is the executable path, so the drawing path is argument 1. A missing or
        /// non-numeric argument throws and exits with code 1.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                // <drawing> <printer> <pages> <auto orientation> <grayscale> <copies> <log file>
                string[] args = Environment.GetCommandLineArgs();
                // The log path is read first, so that a bad argument after it is logged.
                this.sLogFilePath = args[7];
                this.sFileToPrint = args[1];
                this.sPrinterName = args[2];
                // The return value is ignored; an empty range list is caught later in
                // PrintDrawing.
                this.PagesRange.LoadFromString(args[3]);
                // Only the exact string "1" enables an option; any other value disables it.
                this.bAutoOrientation = args[4] == "1";
                this.bGrayscaleMode = args[5] == "1";
                this.nCopyesToPrint = Convert.ToInt32(args[6]);

                EModelViewControl control = this.eDrawingControl1.eDrawingControlWrapper;
                // The handlers are attached before OpenDoc, so they are already in place when the
                // load result is raised.
                control.OnFinishedLoadingDocument += this.eDrawingsControl_OnFinishedLoadingDocument;
                control.OnFailedLoadingDocument += this.eDrawingsControl_OnFailedLoadingDocument;
                control.OnFinishedPrintingDocument += this.eDrawingsControl_OnFinishedPrintingDocument;
                control.OnFailedPrintingDocument += this.eDrawingsControl_OnFailedPrintingDocument;
                control.OpenDoc(this.sFileToPrint);
            }
            catch
            {
                this.CloseApp(0u, "Exception in Form1_Load()");
            }
        }

        #region Printer PagesRange parsing

        /// <summary>
        /// Holds either print-all or a list of inclusive page pairs. For example, "1-3,5" gives
        /// (1,3) and (5,5).
        /// </summary>
        public class PagesRangeType
        {
            public class RangeItemType
            {
                public int nPageFirst, nPageLast;
                public RangeItemType()
                {
                    this.nPageFirst = this.nPageLast = 0;
                }
            }

            public bool bPrintAll;
            public List<RangeItemType> ranges = new List<RangeItemType>();

            public PagesRangeType()
            {
                this.bPrintAll = true;
            }

            /// <summary>
            /// An empty piece returns false. A piece with no dash is a single page, and a dash
            /// splits first from last. A piece that fails to convert, such as "-5" (whose empty
            /// left side is converted) or "3-", adds nothing and returns false. The pair is not
            /// checked for first being at most last.
            /// </summary>
            private bool AppendRange(string substr)
            {
                if (substr.Length <= 0)
                {
                    return false;
                }

                RangeItemType item = new RangeItemType();
                int iDash = substr.IndexOf('-');

                try
                {
                    if (iDash < 0)
                    {
                        item.nPageFirst = item.nPageLast = Convert.ToInt32(substr);
                    }
                    else
                    {
                        item.nPageFirst = Convert.ToInt32(substr.Substring(0, iDash));
                        item.nPageLast = Convert.ToInt32(substr.Substring(iDash + 1));
                    }

                    this.ranges.Add(item);
                }
                catch
                {
                    return false;
                }

                return true;
            }


            /// <summary>
            /// "all" is matched case-insensitively. Otherwise the string is split at commas, and
            /// running i up to Length flushes the last piece. Bad pieces are skipped. For example,
            /// "2,,4-6" yields (2,2) and (4,6). The list is never cleared, so a second call adds to
            /// it.
            /// </summary>
            public bool LoadFromString(string str)
            {
                str = str.ToLower();
                if (str == "all")
                {
                    this.bPrintAll = true;
                    return true;
                }
                this.bPrintAll = false;

                int iSubStrBeginPos = 0;
                for (int i = 0; i <= str.Length; ++i)
                {
                    if (i == str.Length)
                    {
                        AppendRange(str.Substring(iSubStrBeginPos, i - iSubStrBeginPos));
                        break;
                    }
                    if (str[i] == ',')
                    {
                        AppendRange(str.Substring(iSubStrBeginPos, i - iSubStrBeginPos));
                        iSubStrBeginPos = i + 1;
                    }
                }

                return this.ranges.Count > 0;
            }
        }
        #endregion

        #region Printing Functions

        /// <summary>
        /// Called just before a successful exit or a print-failure exit.
        /// </summary>
        private void CloseDrawing()
        {
            IEModelViewControl control = this.eDrawingControl1.eDrawingControlWrapper;
            control.CloseActiveDoc("");
        }

        /// <summary>
        /// Orientation is chosen in stages: portrait by default, landscape if the printer's default
        /// page settings say so, and then, with auto orientation, the sheet's own shape overrides
        /// both.
        /// </summary>
        private void PrintDrawing()
        {
            EMVPrintOrientation paperorientation = EMVPrintOrientation.EMVPrintOrientation_Portrait;
            PrintDocument pd = new PrintDocument();
            try
            {
                pd.PrinterSettings.PrinterName = this.sPrinterName;
                if (pd.PrinterSettings.DefaultPageSettings.Landscape)
                    paperorientation = EMVPrintOrientation.EMVPrintOrientation_Landscape;
            }
            catch
            {
                this.CloseApp(0u, "Exception 1 in PrintDrawing()");
            }

            try
            {
                IEModelViewControl control = this.eDrawingControl1.eDrawingControlWrapper;
                if (this.bAutoOrientation)
                {
                    // A 420 by 297 sheet gives landscape; a square sheet gives portrait. If
                    // reading the sheet size throws, the printer-based choice stays.
                    if (control.SheetWidth > control.SheetHeight)
                        paperorientation = EMVPrintOrientation.EMVPrintOrientation_Landscape;
                    else
                        paperorientation = EMVPrintOrientation.EMVPrintOrientation_Portrait;
                }
            }
            catch
            {

            }

            try
            {
                PaperKind paperSize = pd.PrinterSettings.DefaultPageSettings.PaperSize.Kind;
                PaperSourceKind paperSource = PaperSourceKind.AutomaticFeed;
                IEModelViewControl control = this.eDrawingControl1.eDrawingControlWrapper;
                // Page setup is applied again before every copy, using the printer's default paper
                // size and automatic feed.
                control.SetPageSetupOptions(paperorientation, (int)paperSize, 0, 0, 1, (int)paperSource, this.sPrinterName, 0, 0, 0, 0);
                if (this.PagesRange.bPrintAll)
                {
                    // The all-pages call passes true with zero page bounds. It passes the negation
                    // of bGrayscaleMode as its fifth argument.
                    control.Print4(false, control.FileName, false, false, !this.bGrayscaleMode, EMVPrintType.EMVPrintType_PrintAll, 0.0, 0, 0, true, 0, 0);
                }
                else
                {
                    // Reached when parsing produced no valid range. CloseApp exits, so the loop
                    // below never runs with zero ranges.
                    if (this.PagesRange.ranges.Count == 0)
                    {
                        this.CloseApp(0u, "PagesRange.ranges.Count = 0");
                    }
                    // Each range is a separate print job, and each one raises its own
                    // finished-printing event.
                    for (int i = 0; i < this.PagesRange.ranges.Count; ++i)
                    {
                        control.Print4(false, control.FileName, false, false, !this.bGrayscaleMode, EMVPrintType.EMVPrintType_PrintAll, 0.0, 0, 0, false,
                            PagesRange.ranges[i].nPageFirst,
                            PagesRange.ranges[i].nPageLast);
                    }
                }
            }
            catch
            {
                this.CloseApp(0u, "Exception 3 in PrintDrawing()");
            }
        }

        /// <summary>
        /// Exits with code 1 without closing anything, since no document is open.
        /// </summary>
        private void eDrawingsControl_OnFailedLoadingDocument(string FileName, int ErrorCode, string ErrorString)
        {
            this.CloseApp(0u, "eDrawingsControl_OnFailedLoadingDocument(" + FileName + ")");
        }

        private void eDrawingsControl_OnFailedPrintingDocument(string PrintJobName)
        {
            this.CloseDrawing();
            this.CloseApp(0u, "eDrawingsControl_OnFailedPrintingDocument(" + PrintJobName + ")");
        }

        private void eDrawingsControl_OnFinishedLoadingDocument(string FileName)
        {
            // Starts the first copy; each later copy is started from the finished-printing
            // handler.
            this.PrintDrawing();
        }

        /// <summary>
        /// Each finished copy starts the next, so copies print one after another; with page ranges
        /// a copy is one job a range and is finished once all of them are. Once the count reaches
        /// nCopyesToPrint, which also covers a value of 1 or less, the process exits with success.
        /// </summary>
        private void eDrawingsControl_OnFinishedPrintingDocument(string PrintJobName)
        {
            // With two ranges and two copies, events 1 and 3 return here. Events 2 and 4 each
            // complete a copy: the first starts another copy and the second exits.
            if (!this.PagesRange.bPrintAll && ++this.nPrintedRanges % this.PagesRange.ranges.Count != 0)
                return;
            ++this.nPrintedCopyes;
            if (this.nPrintedCopyes < this.nCopyesToPrint)
            {
                this.PrintDrawing();
            }
            else
            {
                this.CloseDrawing();
                this.CloseApp(1u, "eDrawingsControl_OnFinishedPrintingDocument(" + PrintJobName + ")");
            }
        }
        #endregion

        /// <summary>
        /// components is never assigned in InitializeComponent, so only the base form's disposal
        /// does any work.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.eDrawingControl1 = new eDrawingHostControl.eDrawingControl();
            this.SuspendLayout();
            // 
            // eDrawingControl1
            // 
            this.eDrawingControl1.BackColor = System.Drawing.Color.White;
            this.eDrawingControl1.EnableFeatures = ((short)(32));
            this.eDrawingControl1.Location = new System.Drawing.Point(1, 1);
            this.eDrawingControl1.Name = "eDrawingControl1";
            this.eDrawingControl1.Size = new System.Drawing.Size(282, 191);
            this.eDrawingControl1.TabIndex = 0;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(281, 260);
            this.Controls.Add(this.eDrawingControl1);
            this.Name = "Form1";
            this.Text = "Form1";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private IContainer components = null;
        /// <summary>
        /// Its wrapper is the single control used for opening, printing and closing the document.
        /// </summary>
        private eDrawingHostControl.eDrawingControl eDrawingControl1;
    }
}
