/*
 * Runs one warehouse task on a scanner terminal, either storing goods or allocating a reserve. The
 * user picks a task type in the popup grid, and GetTask loads the task. Each assignment to
 * StoreTask, BucketSlot or CurrentOffering triggers its *Changed method, which redraws the fields
 * and moves focus to the next step. Scans and Enter keys are routed by that state: first a bucket,
 * then products added to the bucket with a pack count, then, once a product is complete, a regular
 * slot that the bucket contents move to. Server replies arrive through DataFetcher.OnResponse,
 * whose result type is kept in currentResultType. StoreTaskChanged reads that value later to
 * decide how to redraw.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.Collections.Generic;

using KTCommon;
using KTCommon.v1;
using KTCommon.Scanner;
using KTCommon.Controls;

using KTCommon.v1.Models.Storing;
using KTCommon.Json;

namespace Storing
{
	/// <summary>
	/// One form holds the whole workflow. The visible panel and the three state properties together
	/// decide what the next scan or key press does.
	/// </summary>
	public class StoringForm : System.Windows.Forms.Form
	{
        #region Windows Form Designer generated code

        /// <summary>
        /// Designer container released in Dispose; the controls built in InitializeComponent are
        /// not added to it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelTotal;
        private System.Windows.Forms.TextBox textBoxTotalQuantity;
        private System.Windows.Forms.Label labelBucketSlot;
        private System.Windows.Forms.Label labelQuantifier;
        private System.Windows.Forms.TextBox textBoxQuantifier;
        private System.Windows.Forms.Label labelQuantity;
        private System.Windows.Forms.Panel panelMain;
        /// <summary>
        /// Created hidden and disabled, and never added to panelMain or the form's Controls in
        /// InitializeComponent.
        /// </summary>
        private KTCommon.Controls.BarcodesControl barcodesControlEdit;
        /// <summary>
        /// Shows the amount still needed in the bucket as text. AddOfferingToBucketSlot and
        /// GetOfferingWithAddToBucketSlot parse this text back as the upper limit, so it must stay
        /// numeric while an offering is open.
        /// </summary>
        private System.Windows.Forms.Label labelNeedQuantity;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label labelTotalQuantity;
        private System.Windows.Forms.Label labelOnSlot;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxBucketSlot;
        private System.Windows.Forms.TextBox textBoxQuantity;
        private System.Windows.Forms.Label labelBarcode;
        private System.Windows.Forms.TextBox textBoxOfferingCode;
        private System.Windows.Forms.Label labelOffering;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.StatusBar statusBar;
        /// <summary>
        /// Overlay over the product area. Its Visible flag is the switch scanner_OnScanCode uses to
        /// send a scan to the regular-slot move instead of to the product lookup.
        /// </summary>
        private System.Windows.Forms.Panel panelRegularSlot;
        private System.Windows.Forms.Label labelRegularSlotCaption;
        private System.Windows.Forms.TextBox textBoxRegularSlot;
        /// <summary>
        /// One popup list reused for task types, the product list and a product's barcodes.
        /// gridView_OnSelect tells these uses apart by the control passed to ForControl when the
        /// list was filled.
        /// </summary>
        private KTCommon.Controls.GridView gridView;

        protected override void Dispose(bool disposing)
        {
            // Only managed resources are released on the disposing path; the base class handles
            // the rest either way.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. All the input boxes except textBoxRegularSlot start disabled, and the
        /// *Changed methods enable them step by step. The form and most boxes share
        /// control_KeyDown, so key handling branches on the sender.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelTotal = new System.Windows.Forms.Label();
            this.textBoxTotalQuantity = new System.Windows.Forms.TextBox();
            this.labelBucketSlot = new System.Windows.Forms.Label();
            this.labelQuantifier = new System.Windows.Forms.Label();
            this.textBoxQuantifier = new System.Windows.Forms.TextBox();
            this.labelQuantity = new System.Windows.Forms.Label();
            this.panelMain = new System.Windows.Forms.Panel();
            this.gridView = new KTCommon.Controls.GridView();
            this.panelRegularSlot = new System.Windows.Forms.Panel();
            this.textBoxRegularSlot = new System.Windows.Forms.TextBox();
            this.labelRegularSlotCaption = new System.Windows.Forms.Label();
            this.labelNeedQuantity = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelTotalQuantity = new System.Windows.Forms.Label();
            this.labelOnSlot = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxBucketSlot = new System.Windows.Forms.TextBox();
            this.textBoxQuantity = new System.Windows.Forms.TextBox();
            this.labelBarcode = new System.Windows.Forms.Label();
            this.textBoxOfferingCode = new System.Windows.Forms.TextBox();
            this.labelOffering = new System.Windows.Forms.Label();
            this.labelDescription = new System.Windows.Forms.Label();
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.barcodesControlEdit = new KTCommon.Controls.BarcodesControl();
            this.panelMain.SuspendLayout();
            this.panelRegularSlot.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelTotal
            // 
            this.labelTotal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTotal.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.labelTotal.Location = new System.Drawing.Point(204, 117);
            this.labelTotal.Name = "labelTotal";
            this.labelTotal.Size = new System.Drawing.Size(431, 16);
            this.labelTotal.Text = "Итого";
            // 
            // textBoxTotalQuantity
            // 
            this.textBoxTotalQuantity.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxTotalQuantity.Enabled = false;
            this.textBoxTotalQuantity.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.textBoxTotalQuantity.Location = new System.Drawing.Point(204, 135);
            this.textBoxTotalQuantity.Name = "textBoxTotalQuantity";
            this.textBoxTotalQuantity.Size = new System.Drawing.Size(431, 23);
            this.textBoxTotalQuantity.TabIndex = 72;
            this.textBoxTotalQuantity.Text = "1";
            this.textBoxTotalQuantity.GotFocus += new System.EventHandler(this.textBox_GotFocus);
            this.textBoxTotalQuantity.TextChanged += new System.EventHandler(this.textBoxTotalQuantity_TextChanged);
            this.textBoxTotalQuantity.KeyDown += new System.Windows.Forms.KeyEventHandler(this.control_KeyDown);
            // 
            // labelBucketSlot
            // 
            this.labelBucketSlot.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.labelBucketSlot.Location = new System.Drawing.Point(8, 2);
            this.labelBucketSlot.Name = "labelBucketSlot";
            this.labelBucketSlot.Size = new System.Drawing.Size(85, 20);
            this.labelBucketSlot.Text = "Корзина";
            // 
            // labelQuantifier
            // 
            this.labelQuantifier.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.labelQuantifier.Location = new System.Drawing.Point(5, 117);
            this.labelQuantifier.Name = "labelQuantifier";
            this.labelQuantifier.Size = new System.Drawing.Size(85, 16);
            this.labelQuantifier.Text = "Количество";
            // 
            // textBoxQuantifier
            // 
            this.textBoxQuantifier.Enabled = false;
            this.textBoxQuantifier.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.textBoxQuantifier.Location = new System.Drawing.Point(5, 135);
            this.textBoxQuantifier.Name = "textBoxQuantifier";
            this.textBoxQuantifier.Size = new System.Drawing.Size(85, 23);
            this.textBoxQuantifier.TabIndex = 71;
            this.textBoxQuantifier.Text = "1";
            // 
            // labelQuantity
            // 
            this.labelQuantity.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.labelQuantity.Location = new System.Drawing.Point(106, 117);
            this.labelQuantity.Name = "labelQuantity";
            this.labelQuantity.Size = new System.Drawing.Size(81, 16);
            this.labelQuantity.Text = "Компл.";
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.gridView);
            this.panelMain.Controls.Add(this.panelRegularSlot);
            this.panelMain.Controls.Add(this.labelNeedQuantity);
            this.panelMain.Controls.Add(this.label6);
            this.panelMain.Controls.Add(this.label4);
            this.panelMain.Controls.Add(this.label3);
            this.panelMain.Controls.Add(this.labelTotalQuantity);
            this.panelMain.Controls.Add(this.labelOnSlot);
            this.panelMain.Controls.Add(this.label2);
            this.panelMain.Controls.Add(this.label1);
            this.panelMain.Controls.Add(this.textBoxBucketSlot);
            this.panelMain.Controls.Add(this.labelTotal);
            this.panelMain.Controls.Add(this.textBoxTotalQuantity);
            this.panelMain.Controls.Add(this.labelBucketSlot);
            this.panelMain.Controls.Add(this.labelQuantifier);
            this.panelMain.Controls.Add(this.textBoxQuantifier);
            this.panelMain.Controls.Add(this.labelQuantity);
            this.panelMain.Controls.Add(this.textBoxQuantity);
            this.panelMain.Controls.Add(this.labelBarcode);
            this.panelMain.Controls.Add(this.textBoxOfferingCode);
            this.panelMain.Controls.Add(this.labelOffering);
            this.panelMain.Controls.Add(this.labelDescription);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(0, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(638, 431);
            // 
            // gridView
            // 
            this.gridView.Location = new System.Drawing.Point(24, 192);
            this.gridView.Name = "gridView";
            this.gridView.Size = new System.Drawing.Size(150, 113);
            this.gridView.TabIndex = 81;
            this.gridView.OnSelect += new KTCommon.Controls.GridView.OnSelectEventHandler(this.gridView_OnSelect);
            this.gridView.OnCustomKeyDown += new KTCommon.Controls.GridView.OnKeyDownEventHandler(this.gridView_OnCustomKeyDown);
            this.gridView.OnHide += new KTCommon.Controls.GridView.OnHideEventHandler(this.gridView_OnHide);
            this.gridView.OnSelectionChanged += new KTCommon.Controls.GridView.OnSelectionChangedEventHandler(this.gridView_OnSelectionChanged);
            // 
            // panelRegularSlot
            // 
            this.panelRegularSlot.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelRegularSlot.BackColor = System.Drawing.Color.FromArgb(0, 64, 128);
            this.panelRegularSlot.Controls.Add(this.textBoxRegularSlot);
            this.panelRegularSlot.Controls.Add(this.labelRegularSlotCaption);
            this.panelRegularSlot.Location = new System.Drawing.Point(24, 52);
            this.panelRegularSlot.Name = "panelRegularSlot";
            this.panelRegularSlot.Size = new System.Drawing.Size(593, 84);
            this.panelRegularSlot.Visible = false;
            // 
            // textBoxRegularSlot
            // 
            this.textBoxRegularSlot.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxRegularSlot.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.textBoxRegularSlot.ForeColor = System.Drawing.Color.FromArgb(0, 64, 128);
            this.textBoxRegularSlot.Location = new System.Drawing.Point(19, 40);
            this.textBoxRegularSlot.Name = "textBoxRegularSlot";
            this.textBoxRegularSlot.Size = new System.Drawing.Size(554, 26);
            this.textBoxRegularSlot.TabIndex = 1;
            this.textBoxRegularSlot.KeyDown += new System.Windows.Forms.KeyEventHandler(this.control_KeyDown);
            // 
            // labelRegularSlotCaption
            // 
            this.labelRegularSlotCaption.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelRegularSlotCaption.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.labelRegularSlotCaption.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.labelRegularSlotCaption.Location = new System.Drawing.Point(19, 14);
            this.labelRegularSlotCaption.Name = "labelRegularSlotCaption";
            this.labelRegularSlotCaption.Size = new System.Drawing.Size(554, 20);
            this.labelRegularSlotCaption.Text = "Ячейка хранения";
            // 
            // labelNeedQuantity
            // 
            this.labelNeedQuantity.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelNeedQuantity.BackColor = System.Drawing.SystemColors.ControlLight;
            this.labelNeedQuantity.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.labelNeedQuantity.ForeColor = System.Drawing.Color.Blue;
            this.labelNeedQuantity.Location = new System.Drawing.Point(258, 92);
            this.labelNeedQuantity.Name = "labelNeedQuantity";
            this.labelNeedQuantity.Size = new System.Drawing.Size(377, 20);
            this.labelNeedQuantity.Text = "0";
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.label6.ForeColor = System.Drawing.Color.FromArgb(0, 64, 192);
            this.label6.Location = new System.Drawing.Point(213, 92);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(65, 20);
            this.label6.Text = "Треб.";
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.label4.Location = new System.Drawing.Point(188, 139);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(10, 16);
            this.label4.Text = "=";
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.label3.Location = new System.Drawing.Point(92, 139);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(10, 16);
            this.label3.Text = "*";
            // 
            // labelTotalQuantity
            // 
            this.labelTotalQuantity.BackColor = System.Drawing.SystemColors.ControlLight;
            this.labelTotalQuantity.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.labelTotalQuantity.Location = new System.Drawing.Point(43, 92);
            this.labelTotalQuantity.Name = "labelTotalQuantity";
            this.labelTotalQuantity.Size = new System.Drawing.Size(59, 20);
            this.labelTotalQuantity.Text = "0";
            // 
            // labelOnSlot
            // 
            this.labelOnSlot.BackColor = System.Drawing.SystemColors.ControlLight;
            this.labelOnSlot.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular);
            this.labelOnSlot.Location = new System.Drawing.Point(158, 92);
            this.labelOnSlot.Name = "labelOnSlot";
            this.labelOnSlot.Size = new System.Drawing.Size(49, 20);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(105, 92);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(82, 20);
            this.label2.Text = "На ячейке";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(5, 92);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(40, 20);
            this.label1.Text = "Всего";
            // 
            // textBoxBucketSlot
            // 
            this.textBoxBucketSlot.Enabled = false;
            this.textBoxBucketSlot.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.textBoxBucketSlot.Location = new System.Drawing.Point(8, 23);
            this.textBoxBucketSlot.Name = "textBoxBucketSlot";
            this.textBoxBucketSlot.Size = new System.Drawing.Size(94, 23);
            this.textBoxBucketSlot.TabIndex = 73;
            this.textBoxBucketSlot.KeyDown += new System.Windows.Forms.KeyEventHandler(this.control_KeyDown);
            // 
            // textBoxQuantity
            // 
            this.textBoxQuantity.Enabled = false;
            this.textBoxQuantity.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.textBoxQuantity.Location = new System.Drawing.Point(106, 135);
            this.textBoxQuantity.Name = "textBoxQuantity";
            this.textBoxQuantity.Size = new System.Drawing.Size(81, 23);
            this.textBoxQuantity.TabIndex = 70;
            this.textBoxQuantity.Text = "1";
            this.textBoxQuantity.GotFocus += new System.EventHandler(this.textBox_GotFocus);
            this.textBoxQuantity.TextChanged += new System.EventHandler(this.textBoxQuantity_TextChanged);
            this.textBoxQuantity.KeyDown += new System.Windows.Forms.KeyEventHandler(this.control_KeyDown);
            // 
            // labelBarcode
            // 
            this.labelBarcode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelBarcode.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.labelBarcode.Location = new System.Drawing.Point(108, 2);
            this.labelBarcode.Name = "labelBarcode";
            this.labelBarcode.Size = new System.Drawing.Size(527, 20);
            this.labelBarcode.Text = "Штрих-код продукта";
            // 
            // textBoxOfferingCode
            // 
            this.textBoxOfferingCode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxOfferingCode.Enabled = false;
            this.textBoxOfferingCode.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.textBoxOfferingCode.Location = new System.Drawing.Point(108, 23);
            this.textBoxOfferingCode.Name = "textBoxOfferingCode";
            this.textBoxOfferingCode.Size = new System.Drawing.Size(527, 23);
            this.textBoxOfferingCode.TabIndex = 69;
            this.textBoxOfferingCode.KeyDown += new System.Windows.Forms.KeyEventHandler(this.control_KeyDown);
            this.textBoxOfferingCode.TextChanged += new System.EventHandler(this.textBoxOfferingCode_TextChanged);
            // 
            // labelOffering
            // 
            this.labelOffering.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelOffering.BackColor = System.Drawing.SystemColors.ControlLight;
            this.labelOffering.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.labelOffering.ForeColor = System.Drawing.Color.Maroon;
            this.labelOffering.Location = new System.Drawing.Point(8, 49);
            this.labelOffering.Name = "labelOffering";
            this.labelOffering.Size = new System.Drawing.Size(627, 40);
            // 
            // labelDescription
            // 
            this.labelDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDescription.BackColor = System.Drawing.SystemColors.Info;
            this.labelDescription.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.labelDescription.Location = new System.Drawing.Point(2, 161);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(633, 267);
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point(0, 431);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(638, 24);
            // 
            // barcodesControlEdit
            // 
            this.barcodesControlEdit.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.barcodesControlEdit.Enabled = false;
            this.barcodesControlEdit.Location = new System.Drawing.Point(13, 206);
            this.barcodesControlEdit.Name = "barcodesControlEdit";
            this.barcodesControlEdit.Size = new System.Drawing.Size(239, 194);
            this.barcodesControlEdit.TabIndex = 63;
            this.barcodesControlEdit.Visible = false;
            // 
            // StoringForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(638, 455);
            this.Controls.Add(this.panelMain);
            this.Controls.Add(this.statusBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StoringForm";
            this.Text = "На склад / Распр. резерва";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.StoringForm_Closing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.control_KeyDown);
            this.Load += new System.EventHandler(this.StoringForm_Load);
            this.panelMain.ResumeLayout(false);
            this.panelRegularSlot.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Сканер

        private Scanner scanner = null;

        /// <summary>
        /// Runs from the constructor after InitializeComponent, because it writes status text into
        /// labelDescription and statusBar.
        /// </summary>
        private void InitializeScanner()
        {
            try
            {
                // Shown before the Scanner constructor runs, so the user sees it while
                // initialisation is in progress.
                Utils.SetText(labelDescription, "Инициализация сканера...");

                this.scanner = new Scanner();

                // On failure the instance stays in the field, but no scan handler is attached and
                // scanning is not started. Later StartScan calls still reach it, because they only
                // check for null.
                if (this.scanner.Inited == false)
                {
                    MessageBox.Show("Ошибка инициализации сканера!!!");

                }
                else
                {
                    Utils.SetText(this.labelDescription, "F4 - Начать работу");
                    Utils.SetText(this.statusBar, "F1- Справка");
                    this.scanner.OnScanCode +=
                        new KTCommon.Scanner.Scanner.OnScanCodeHandler(scanner_OnScanCode);
                    this.scanner.StartScan();
                }

            }
            catch (Exception ex)
            {
                // Any exception from the Scanner is shown to the user and not rethrown, so the
                // form still opens without a working scanner.
                MessageBox.Show("Ошибка в:\n InitializeScanner \n" + ex.Message);
            }
        }

        /// <summary>
        /// Picks the target of a scan from the form state. With no bucket, the code is a bucket.
        /// With a bucket and the regular-slot panel hidden, it is a product barcode. With the panel
        /// visible, it is the destination slot.
        /// </summary>
        private void scanner_OnScanCode(string barcode)
        {
            try
            {
                // Scans that arrive while a request is running are dropped with a beep. They are
                // not queued, so the user has to scan again.
                if (this.dataFetcher.Processing == true)
                {
                    KTCommon.Utils.Beep(KTCommon.BeepType.Asterisk);
                    return;
                }

                if (this.BucketSlot == null)
                {
                    // The code is echoed into the box before the lookup. If the bucket is not
                    // found, BucketSlotChanged clears it again.
                    Utils.SetText(this.textBoxBucketSlot, barcode);
                    this.GetBucketSlot(barcode);
                }
                else if (this.panelRegularSlot.Visible == false)
                {
                    Utils.SetText(this.textBoxOfferingCode, barcode);
                    this.GetOfferingWithAddToBucketSlot(barcode);
                }
                else if (this.panelRegularSlot.Visible)
                {
                    Utils.SetText(this.textBoxRegularSlot, barcode);
                    this.MoveOfferingsToRegularSlot(barcode);
                }
            }
            catch (Exception ex) {
                // Errors from the lookups end up only in the description label, with no dialog.
                Utils.SetText(this.labelDescription, ex.Message);
            }
        }

        #endregion Сканер

        #region Приватные переменные

        /// <summary>
        /// Created with the form. Its Processing flag is what the key, grid and scan handlers check
        /// to ignore input while a request runs.
        /// </summary>
        private KTCommon.v1.DataFetcher dataFetcher = new KTCommon.v1.DataFetcher();

        /// <summary>
        /// Mirrors the flag passed to the OnProcessing event.
        /// </summary>
        private bool requestProcessing = false;

        /// <summary>
        /// Backing field for StoreTask; assign through the property so the screen follows.
        /// </summary>
        private KTCommon.v1.Models.Storing.StoringTask _storeTask = null;

        private TaskStatus _taskStatus;

        /// <summary>
        /// Result type of the last server reply. It starts as Unknown, so the first StoreTask
        /// assignment takes the Unknown branch in StoreTaskChanged and starts bucket selection.
        /// </summary>
        private OperationResult currentResultType = OperationResult.Unknown;

        /// <summary>
        /// The form colour as set by the designer, captured in the constructor.
        /// </summary>
        private Color backColor;

        /// <summary>
        /// One-based page of the product list. GetOfferingsList moves it back by one when a page
        /// comes back empty, so paging past the end returns to the last page with data.
        /// </summary>
        private int currentPage = 1;

        #endregion Приватные переменные

        #region Конструкторы
        /// <summary>
        /// Order matters: the controls must exist before InitializeScanner writes to them, and the
        /// fetcher events are hooked before any request can be made.
        /// </summary>
        public StoringForm()
		{

            
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            InitializeScanner();

            this.backColor = this.BackColor;

            dataFetcher.OnResponse += new DataFetcher.OnResponseEventHandler(dataFetcher_OnResponse);
            dataFetcher.OnProcessing += new DataFetcher.OnProcessingHandler(dataFetcher_OnProcessing);


            // The grid gets the form as its owner before any list is shown.
            this.gridView.Init(this);
		}

        /// <summary>
        /// Called by the fetcher when a request starts or ends.
        /// </summary>
        private void dataFetcher_OnProcessing(bool processing)
        {
            requestProcessing = processing;
        }
        #endregion
        #region Обработка сообщений сервера

        /// <summary>
        /// Handles every reply the fetcher reports. Error and NotFound only alert. Terminate and
        /// Complete also change the workflow state.
        /// </summary>
        private void dataFetcher_OnResponse(ResultInfo resultInfo)
        {
            // Stored before the switch so StoreTaskChanged, which may run during the Complete
            // branch below, sees the new result type.
            currentResultType = resultInfo.OperationResult;

            switch (currentResultType)
            {
                case OperationResult.Error:
                    
                    Utils.Beep(BeepType.Asterisk);
                    MessageBox.Show(resultInfo.Message);

                    break;

                case OperationResult.NotFound:
                    Utils.Beep(BeepType.Exclamation);
                    MessageBox.Show(resultInfo.Message);

                    break;

                // The bucket part of the task is done. Product fields are reset, product entry is
                // disabled, and the regular-slot panel opens for the scan of the destination slot.
                // Scanning is restarted in case the scanner was stopped.
                case OperationResult.Terminate:
                    Utils.Beep(BeepType.Question);
                    Utils.SetText(this.labelDescription, "Отсканируйте ячейку хранения");
                    Utils.SetText(this.statusBar, "Задание выполнено");
                    Utils.SetText(this.textBoxOfferingCode, "");
                    Utils.SetText(this.labelNeedQuantity, "");
                    Utils.SetText(this.labelOnSlot, "");
                    Utils.SetText(this.labelTotalQuantity, "");
                    Utils.SetText(this.textBoxQuantifier, "1");
                    Utils.SetText(this.textBoxQuantity, "0");
                    Utils.SetText(this.textBoxTotalQuantity, "0");

                    Utils.Enable(this.textBoxOfferingCode, false);
                    Utils.SetText(this.textBoxOfferingCode, "");
                    Utils.SetText(this.labelOffering, "");
                    ShowHideControlsForRegularSlot(true);
                    if (this.scanner != null) this.scanner.StartScan();
                    
                    break;

                // The task is closed. Offering, bucket and task are cleared in that order, and
                // each setter redraws its part, which ends with the StoreTaskChanged null branch.
                // The task-type picker then opens for the next task.
                case OperationResult.Complete:
                    Utils.SetText(this.labelDescription, "F4 - Выбор задания");
                    Utils.SetText(this.statusBar, "Задание закрыто");
                    Utils.Beep(BeepType.Question);
                    Utils.SetText(this.textBoxBucketSlot, "");
                    Utils.Focus(this.textBoxBucketSlot);
                    Utils.Enable(this.textBoxOfferingCode, false);
                    this.CurrentOffering = null;
                    this.BucketSlot = null;
                    this.StoreTask = null;
                    ShowHideControlsForRegularSlot(false);
                    MessageBox.Show("Задание закрыто!");
                    SelectTaskType();
                    break;

                // Any other result, including Unknown, gets only BeepType.None.
                default:
                    Utils.Beep(BeepType.None);
                    break;
            }



        }
        #endregion

        #region Свойства
        /// <summary>
        /// The setter always calls StoreTaskChanged, even when the same task is assigned again or
        /// the value is null.
        /// </summary>
        public KTCommon.v1.Models.Storing.StoringTask StoreTask
        {
            get
            {
                return _storeTask;
            }
            set
            {
                _storeTask = value;
                this.StoreTaskChanged(_storeTask);
            }
        }

        /// <summary>
        /// With no task loaded, the getter reports stsDontExists and the setter does nothing.
        /// </summary>
        public TaskStatus TaskStatus
        {
            get
            {
                if (this.StoreTask == null) return TaskStatus.stsDontExists;

                return this.StoreTask.Status;
            }
            set
            {
                if(this.StoreTask == null) return;

                this.StoreTask.Status = value;
                // Reads the status back from the task, so TaskStatusChanged receives the value
                // actually stored.
                this.TaskStatusChanged(this.StoreTask.Status);
            }
        }

        private void TaskStatusChanged(TaskStatus taskStatus)
        {
            switch (taskStatus)
            {
                case TaskStatus.stsQueued:

                    break;

                case TaskStatus.stsPending:

                    break;

                case TaskStatus.stsReassign:

                    break;

                case TaskStatus.stsInProgress:

                    break;

                case TaskStatus.stsOnCollect:

                    break;

                case TaskStatus.stsCompleted:

                    break;

                case TaskStatus.stsClosed:

                    break;

            }
        }

        private KTCommon.v1.BucketSlot _bucketSlot = null;

        /// <summary>
        /// Setting null as well as a bucket redraws the screen through BucketSlotChanged.
        /// GetBucketSlot therefore shows "not found" whenever the fetch returns null.
        /// </summary>
        public KTCommon.v1.BucketSlot BucketSlot
        {
            get
            {
                return _bucketSlot;
            }
            set
            {
                _bucketSlot = value;
                this.BucketSlotChanged(_bucketSlot);
            }
        }

        private KTCommon.v1.Models.Storing.StoringOffering _currentOffering = null;

        /// <summary>
        /// Every assignment, including null, runs CurrentOfferingChanged, which can itself set this
        /// property to null again (see its reserve-allocation branch).
        /// </summary>
        public KTCommon.v1.Models.Storing.StoringOffering CurrentOffering
        {
            get
            {
                return _currentOffering;
            }
            set
            {
                _currentOffering = value;
                this.CurrentOfferingChanged(_currentOffering);
            }
        }
        #endregion

        #region Обработчики событий Form

        /// <summary>
        /// Redraws for a new task. With null, it resets the title and prompts. Otherwise the
        /// reaction depends on the previous server result in currentResultType, not only on the
        /// task.
        /// </summary>
        private void StoreTaskChanged(KTCommon.v1.Models.Storing.StoringTask storeTask)
        {
            if (storeTask == null)
            {
                Utils.SetText(this, "[...]");
                Utils.SetText(this.labelDescription, "F4 - Выбор задания");
                Utils.SetText(this.statusBar, "F1- Справка");
                Utils.SetText(this.textBoxBucketSlot);
                return;
            }

            // The slot caption switches between storage slot and collection slot by task type.
            // GetCustomerSlotsByStoreTaskID may overwrite it later for non-storing tasks.
            Utils.SetText(labelRegularSlotCaption, storeTask.Type == TaskType.stt_Storing ? "Ячейка хранения" : "Ячейка сбора");
            switch (storeTask.Status)
            {
                case TaskStatus.stsDontExists:
                    break;

                default:
                    // Error has no case here, so a task assigned after an error changes nothing
                    // beyond the caption.
                    switch (this.currentResultType)
                    {
                        case OperationResult.NotFound:
                            Utils.SetText(this.labelDescription, "F4 - Выбор задания");
                            Utils.SetText(this.statusBar, "F1- Справка");
                            break;

                        case OperationResult.Terminate:
                            this.ShowHideControlsForRegularSlot(true);
                            break;

                        case OperationResult.Complete:
                            Utils.SetText(this, "[...]");
                            Utils.SetText(this.labelDescription, "F4 - Выбор задания");
                            Utils.SetText(this.statusBar, "F1- Справка");
                            Utils.Enable(this.textBoxBucketSlot, false);
                            Utils.Enable(this.textBoxOfferingCode, false);
                            Utils.Focus(this);
                            break;

                        // The normal path after GetTask. The title shows number and account, the
                        // bucket box is enabled, scanning starts, and a bucket request is sent
                        // right away instead of waiting for a scan.
                        case OperationResult.Unknown:
                            string taskNumberCustomer = string.Format("{0} :: {1}",
                                storeTask.Number, storeTask.AccountName);
                            Utils.SetText(this, taskNumberCustomer);
                            Utils.SetText(this.labelDescription, "Выберите корзину...");
                            Utils.SetText(this.statusBar,
                                string.Format("{0} :: {1}", (storeTask.Type == TaskType.stt_Storing ? "На склад" : "Распр. рез.") , storeTask.Number ));
                            Utils.Enable(this.textBoxBucketSlot, true);
                            Utils.Focus(this.textBoxBucketSlot);
                            if (this.scanner != null) this.scanner.StartScan();
                            GetBucketSlot(Guid.Empty.ToString());
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// A null bucket re-enables bucket entry. A found bucket locks its box and moves input on
        /// to the product barcode.
        /// </summary>
        private void BucketSlotChanged(KTCommon.v1.BucketSlot bucketSlot)
        {
            if (bucketSlot == null)
            {
                Utils.SetText(labelDescription, "Выберите корзину...");
                Utils.SetText(statusBar, "Корзина не найдена");
                Utils.SetText(textBoxBucketSlot, "");
                Utils.Enable(textBoxBucketSlot, true);
            }
            else
            {
                Utils.SetText(labelDescription, "Отсканируйте продукт");
                Utils.SetText(statusBar, "Корзина - ОК");
                Utils.SetText(textBoxBucketSlot, bucketSlot.Code);
                Utils.Enable(textBoxBucketSlot, false);
                Utils.Enable(textBoxOfferingCode, true);
                Utils.Focus(textBoxOfferingCode);
            }
        }

        /// <summary>
        /// Изменена текущая номенклатура
        /// </summary>
        /// <param name="storingOffering"></param>
        private void CurrentOfferingChanged(KTCommon.v1.Models.Storing.StoringOffering storingOffering)
        {
            // Null clears all quantity fields and puts focus back on the product barcode box.
            // Otherwise the offering's counts and default quantities are shown.
            if (storingOffering == null)
            {
                Utils.SetText(labelNeedQuantity, "");
                Utils.SetText(labelOnSlot, "");
                Utils.SetText(labelTotalQuantity, "");

                Utils.Enable(textBoxQuantifier, false);
                Utils.Enable(textBoxQuantity, false);
                Utils.Enable(textBoxTotalQuantity, false);

                Utils.SetText(textBoxQuantifier, "1");
                Utils.SetText(textBoxQuantity, "0");
                Utils.SetText(textBoxTotalQuantity, "0");

                Utils.Enable(textBoxOfferingCode, true);
                Utils.SetText(textBoxOfferingCode, "");
                Utils.Focus(textBoxOfferingCode);

                Utils.SetText(labelOffering, "");
                Utils.SetText(statusBar, "Продукт не найден");
                Utils.SetText(labelDescription, "Отсканируйте продукт");
                return;
            }

            Utils.SetText(this.labelOffering, storingOffering.Name);
            Utils.SetText(this.labelOnSlot, storingOffering.OnBucketSlot);
            // Amount still needed in the bucket: the task amount minus what is already in the
            // bucket and already in the regular slot. For example, 10 in task, 3 in bucket and 2
            // in slot gives 5.
            decimal RequiredAmountInBucket = (decimal)(storingOffering.InTask - storingOffering.OnBucketSlot - storingOffering.OnRegularSlot);
            Utils.SetText(this.labelNeedQuantity, RequiredAmountInBucket);
            Utils.SetText(this.labelTotalQuantity, storingOffering.InTask);

            Utils.Enable(this.textBoxQuantity, true);
            Utils.Enable(this.textBoxTotalQuantity, true);

            // The default entry is one pack of the selected barcode. For example, a quantifier of
            // 6 shows 1 × 6 = 6 as the total.
            Utils.SetText(textBoxQuantifier, storingOffering.Barcode.Quantifier);
            Utils.SetText(textBoxQuantity, 1);
            Utils.SetText(textBoxTotalQuantity, storingOffering.Barcode.Quantifier);
            Utils.Focus(textBoxTotalQuantity);

            Utils.Enable(this.textBoxOfferingCode, true);

            Utils.SetText(textBoxOfferingCode, storingOffering.Barcode.Code);

            Utils.SetText(statusBar, "Продукт - OK");
            // The stored-slot list replaces the description text only when the server sent one.
            if (storingOffering.StoredSlots != null)
            {
                Utils.SetText(labelDescription, string.Join("; ", storingOffering.StoredSlots));
            }

            // In reserve allocation, if the bucket already holds everything not yet in the regular
            // slot (for example 10 in task, 2 in slot, 8 in bucket), there is nothing left to add.
            // The offering is dropped, which re-enters this method with null, and the slot panel
            // opens.
            if (TaskType.stt_Storing != StoreTask.Type && CurrentOffering.OnBucketSlot > 0 &&
                (CurrentOffering.InTask - CurrentOffering.OnRegularSlot) == CurrentOffering.OnBucketSlot)
            {
                gridView.HideControl();
                CurrentOffering = null;
                ShowHideControlsForRegularSlot(true);
                return;
            }

            // When the product has several barcodes, a picker bound to textBoxTotalQuantity opens
            // so the user can pick the pack size. gridView_OnSelect handles the choice.
            if (CurrentOffering.Barcodes != null && CurrentOffering.Barcodes.Count > 1)
            {
                List<ListHeader> headers = new List<ListHeader>();
                List<ListItem> items = new List<ListItem>();


                headers.Add(new ListHeader("ID", 0));
                headers.Add(new ListHeader("Штрих-код", 60));
                headers.Add(new ListHeader("Комплектация", 40));
                List<object> itemvalues;
                foreach (OfferingCode oc in CurrentOffering.Barcodes)
                {
                    itemvalues = new List<object>();
                    itemvalues.Add(oc.ID);
                    itemvalues.Add(oc.Code);
                    itemvalues.Add(oc.Quantifier);
                    items.Add(new ListItem(itemvalues));

                }

                // The popup sits at one fifth of the form's size and is three fifths wide and two
                // fifths high. For example, a 640×480 form gives the point (128,96) and the size
                // (384,192).
                gridView.Clear().ForControl(this.textBoxTotalQuantity).SetHeaders(headers).SetListItems(items).
                        ShowControl(new System.Drawing.Point(this.Size.Width / 5, this.Size.Height / 5),
                            new Size(this.Size.Width / 5 * 3, this.Size.Height / 5 * 2)).
                        Title = "Штрих-коды";
            }
            else
            {
                gridView.HideControl();
                Utils.Focus(textBoxTotalQuantity);
            }
        }

        /// <summary>
        /// The picker is bound to the form itself. The first column holds the task-type name, which
        /// gridView_OnSelect passes to GetTask as the taskType argument.
        /// </summary>
        private void SelectTaskType()
        {
            List<ListHeader> headers = new List<ListHeader>();
            List<ListItem> items = new List<ListItem>();

            headers.Add(new ListHeader("ID", 0));
            headers.Add(new ListHeader("Тип задания", 100));
            List<object> itemvalues = new List<object>();
            itemvalues.Add("stt_Storing");
            itemvalues.Add("На склад");
            items.Add(new ListItem(itemvalues));
            itemvalues = new List<object>();
            itemvalues.Add("stt_ReserveAllocation");
            itemvalues.Add("Распр. резерва");
            items.Add(new ListItem(itemvalues));

            gridView.Clear().ForControl(this).SetHeaders(headers).SetListItems(items).
                            ShowControl(new System.Drawing.Point(this.Size.Width / 5, this.Size.Height / 5),
                                new Size(this.Size.Width / 5 * 3, this.Size.Height / 5 * 2)).
                            Title = "Тип задания";
        }

        #endregion Обработчики событий Form

        #region Job Methods
        public KTCommon.v1.Models.Storing.StoringTask GetTask()
        {
            return GetTask("");
        }
        /// <summary>
        /// Requests a task, adding taskType to the query only when it is given. The assignment to
        /// StoreTask runs StoreTaskChanged, which can immediately send the bucket request, so one
        /// call may cause two server round trips.
        /// </summary>
        public KTCommon.v1.Models.Storing.StoringTask GetTask(string taskType)
        {
            UrlBuilder builder = new UrlBuilder(
    "Storing");

            if (!string.IsNullOrEmpty(taskType)) {
                builder.Append("taskType", taskType);
            }

            this.StoreTask = dataFetcher.Get<KTCommon.v1.Models.Storing.StoringTask>(builder.ToString());

            return this.StoreTask;
        }

        public KTCommon.v1.BucketSlot GetBucketSlot(string slotCode)
        {
            // Without a task there is no request, and the current bucket stays as it is.
            if (this.StoreTask == null) return null;

            UrlBuilder builder = new UrlBuilder(
                string.Format("Storing/{0}/bucket", this.StoreTask.ID));

            builder.Append("barcode", slotCode);

            // A null reply is also assigned, so a failed lookup resets the bucket step.
            this.BucketSlot = dataFetcher.Get<KTCommon.v1.BucketSlot>(builder.ToString());

            return this.BucketSlot;
        }

        /// <summary>
        /// Fetches one page of the task's products, for the current bucket or with an all-zero GUID
        /// when there is none, and shows them in the grid. An empty or null page moves currentPage
        /// back, returns an empty list and leaves the grid as it was.
        /// </summary>
        public List<KTCommon.v1.Models.Storing.StoringOffering> GetOfferingsList()
        {
            if (this.StoreTask == null)
            {
                MessageBox.Show("Не выбрано задание!");
                return null;
            }

            UrlBuilder builder = new UrlBuilder(
    string.Format("Storing/{0}/getOfferingsList", this.StoreTask.ID));

            builder.Append(
                "bucketSlotID", this.BucketSlot != null ? this.BucketSlot.ID : Guid.Empty.ToString());
            builder.Append("page", currentPage);

            List<StoringOffering> items = dataFetcher.Get<List<StoringOffering>>(builder.ToString());

            if (items == null || items.Count == 0)
            {
                if (--currentPage < 1) { currentPage = 1; }
                return new List<StoringOffering>();
            }

            List<ListHeader> headers = new List<ListHeader>();
            List<ListItem> listItems = new List<ListItem>();

            headers.Add(new ListHeader("ID", 0));
            headers.Add(new ListHeader("Индекс", 15));
            headers.Add(new ListHeader("Наименование", 40));
            headers.Add(new ListHeader("Задание", 15));
            headers.Add(new ListHeader("Корзина", 15));
            headers.Add(new ListHeader("Яч. хран.", 15));
            
            Color itemColor = Color.Black;

            foreach (StoringOffering so in items)
            {
                List<object> itemValues = new List<object>();
                itemValues.Add(so.ID);
                itemValues.Add(so.Index);
                itemValues.Add(so.Name);
                itemValues.Add(so.InTask);
                itemValues.Add(so.OnBucketSlot);
                itemValues.Add(so.OnRegularSlot);

                // The first matching rule sets the row colour. Green: all in the regular slot.
                // Violet: slot plus bucket cover the task. Blue: partly placed. Red: the primary
                // slot holds less than is still missing (10 in task, none placed, 6 on primary
                // gives red). Black: otherwise.
                if (so.InTask == so.OnRegularSlot)
                {
                    itemColor = Color.Green;
                }
                else if (so.InTask == (so.OnRegularSlot + so.OnBucketSlot))
                {
                    itemColor = Color.Violet;
                }
                else if (so.OnBucketSlot > 0 || so.OnRegularSlot > 0)
                {
                    itemColor = Color.Blue;
                }
                else if (so.OnPrimarySlot < (so.InTask - so.OnRegularSlot - so.OnBucketSlot))
                {
                     itemColor = Color.Red;
                }
                else
                {
                    itemColor = Color.Black;
                }

                listItems.Add(new ListItem(itemValues, itemColor));
            }

            // Bound to the product barcode box, so a selection is loaded through GetOfferingByID.
            gridView.Clear().ForControl(this.textBoxOfferingCode).SetHeaders(headers).SetListItems(listItems).ShowControl().
                Title = "Продукты";
            return items;
        }

        /// <summary>
        /// Asks the server for the next queued product for the current bucket and makes it the
        /// current offering, or null if none comes back.
        /// </summary>
        public StoringOffering GetStoringOffering()
        {
            if (this.BucketSlot == null)
            {
                MessageBox.Show("Не выбрано корзину!");
                return null;
            }

            UrlBuilder builder = new UrlBuilder(
                string.Format("Storing/{0}/offeringFromQueue", this.StoreTask.ID));

            builder.Append("bucketSlotID", this.BucketSlot.ID);

            this.CurrentOffering = dataFetcher.Get<StoringOffering>(builder.ToString());

            return this.CurrentOffering;

        }

        /// <summary>
        /// Validates the entered amount against the needed amount shown, posts the offering with
        /// that quantity, and clears it. The cleared CurrentOffering is returned, so callers get
        /// null on every path.
        /// </summary>
        public StoringOffering AddOfferingToBucketSlot()
        {

            if (this.CurrentOffering == null){
                KTCommon.Utils.Beep(KTCommon.BeepType.Asterisk);
                MessageBox.Show("Отсутствует продукт!!!");
                return null;
            }
            bool complete = false;
            // Total = packs × pack size, with 1 as the fallback when the pack size does not parse.
            // For example, 2 × 6 = 12.
            decimal q = KTCommon.Utils.StrToDecimal(this.textBoxQuantity.Text) *
                        KTCommon.Utils.StrToDecimal(this.textBoxQuantifier.Text, 1);
            decimal needQ = KTCommon.Utils.StrToDecimal(this.labelNeedQuantity.Text);

            // Taken before the range check. A total exactly equal to the need (12 of 12) opens the
            // regular-slot panel after the post, while 13 of 12 is rejected below.
            complete = q == needQ;

            if (q <= 0 || q > needQ)
            {
                KTCommon.Utils.Beep(KTCommon.BeepType.Asterisk);
                MessageBox.Show(
                    string.Format("Значение должно быть больше 0 и меньше/равно {0}", needQ),
                   "Недопустимое количество");
                return null;

            }

            // The quantity is sent inside the serialized offering, not as a query parameter.
            CurrentOffering.Quantity = (double)q;
            UrlBuilder builder = new UrlBuilder(
                string.Format("Storing/{0}/addOfferingToBucketSlot", this.StoreTask.ID));

            builder.Append("bucketSlotID", this.BucketSlot.ID);

            string jsonData = KTCommon.Json.Converter.Serialize(CurrentOffering);
            dataFetcher.Post(builder.ToString(), jsonData);

            CurrentOffering = null;
            if (complete)
            {
                ShowHideControlsForRegularSlot(true);
            }
            return CurrentOffering;
        }



        /// <summary>
        /// Handles a product barcode. If an offering is already open, its entered quantity is first
        /// checked as in AddOfferingToBucketSlot and sent with the request. A quantity that
        /// completes the product is posted without reading a reply, and the slot panel opens.
        /// Otherwise the server's reply becomes the current offering.
        /// </summary>
        public StoringOffering GetOfferingWithAddToBucketSlot(string offeringBarcode )
        {
            bool complete = false;
            if (this.CurrentOffering != null)
            {
                decimal q = KTCommon.Utils.StrToDecimal(this.textBoxQuantity.Text) *
                  KTCommon.Utils.StrToDecimal(this.textBoxQuantifier.Text, 1);
                decimal needQ = KTCommon.Utils.StrToDecimal(this.labelNeedQuantity.Text);

                complete = q == needQ;

                if (q <= 0 || q > needQ)
                {
                    KTCommon.Utils.Beep(KTCommon.BeepType.Asterisk);
                    MessageBox.Show(
                        string.Format("Значение должно быть больше 0 и меньше/равно {0}", needQ),
                       "Недопустимое количество");
                    return null;

                }
                CurrentOffering.Quantity = (double) q;
            }
                
            UrlBuilder builder = new UrlBuilder(string.Format("Storing/{0}/getOfferingWithAddToBucketSlot", this.StoreTask.ID));

            builder.Append("bucketSlotID", this.BucketSlot.ID);
            builder.Append("offeringBarcode", offeringBarcode);
            // With no open offering, the serialized null offering is what goes in the body.
            string jsonData = Converter.Serialize(CurrentOffering);
            if (complete)
            {
                dataFetcher.Post(builder.ToString(), jsonData);
                CurrentOffering = null;
                ShowHideControlsForRegularSlot(true);
            }
            else
            {
                CurrentOffering = dataFetcher.Post<StoringOffering>(builder.ToString(), jsonData);
                // A null reply clears the screen through the setter before the dialog appears.
                if (CurrentOffering == null)
                {
                    MessageBox.Show("Продукт не найден!");
                }
            }

            return CurrentOffering;
        }

        /// <summary>
        /// Loads a product chosen from the list. Nothing is requested while no task or bucket is
        /// set, when the task is completed, or while another offering is still open, and null is
        /// returned in those cases.
        /// </summary>
        public KTCommon.v1.Models.Storing.StoringOffering GetOfferingByID(string id)
        {

            if (this.StoreTask == null || this.BucketSlot == null ||
                this.StoreTask.Status == TaskStatus.stsCompleted || this.CurrentOffering != null)
                return null;

            UrlBuilder builder = new UrlBuilder(
                string.Format("Storing/{0}/getOfferingByID", this.StoreTask.ID));

            builder.Append("bucketSlotID", this.BucketSlot.ID);
            builder.Append("offeringID", id);

            this.CurrentOffering = dataFetcher.Get<StoringOffering>(builder.ToString());

            return this.CurrentOffering;
        }

        /// <summary>
        /// Only for reserve allocation: replaces the slot-panel caption with the text the server
        /// returns, and keeps the existing caption when that text is empty.
        /// </summary>
        private void GetCustomerSlotsByStoreTaskID()
        {
            if (this.StoreTask == null || this.StoreTask.Type == TaskType.stt_Storing)
            {
                return;
            }
        
            UrlBuilder builder = new UrlBuilder(
                string.Format("Storing/{0}/GetCustomerSlotsByStoreTaskID", this.StoreTask.ID));

            string slots = dataFetcher.Get<string>(builder.ToString());
            if (!string.IsNullOrEmpty(slots))
                Utils.SetText(labelRegularSlotCaption, slots);
        }

        /// <summary>
        /// Posts the bucket and the scanned destination slot, then hides the panel and returns
        /// focus to product entry. This happens whatever the reply is; any further reaction comes
        /// through dataFetcher_OnResponse.
        /// </summary>
        private void MoveOfferingsToRegularSlot(string barcode)
        {
            UrlBuilder builder = new UrlBuilder(
                string.Format("Storing/{0}/moveOfferingsToRegularSlot", this.StoreTask.ID));

            builder.Append("bucketSlotID",
                this.BucketSlot == null ? Guid.Empty.ToString() : this.BucketSlot.ID);

            builder.Append("regularSlot", barcode);

            dataFetcher.Post(builder.ToString());

            ShowHideControlsForRegularSlot(false);

        }
        #endregion

        #region Helpers
        /// <summary>
        /// The one place that opens or closes the regular-slot panel with side effects. Opening
        /// refreshes the caption from the server first, and both directions clear the slot box and
        /// move focus.
        /// </summary>
        private void ShowHideControlsForRegularSlot(bool isVisible)
        {
            if (isVisible)
            { 
                GetCustomerSlotsByStoreTaskID();
            }
            Utils.VisibleControl(panelRegularSlot, isVisible);
            Utils.SetText(textBoxRegularSlot, "");

            if (isVisible)
            {
                Utils.Focus(textBoxRegularSlot);
            }
            else
            {
                Utils.Focus(this.textBoxOfferingCode);
            }
        }
        #endregion Helpers

        #region Обработчики событий элементов формы
        /// <summary>
        /// Shared key handler for the form and the input boxes. It branches on the sender and does
        /// nothing while a request is running.
        /// </summary>
        private void control_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (this.dataFetcher.Processing == true)
            {
                return;
            }
            switch (e.KeyCode)
            {
                // These keys are consumed with no action.
                case Keys.RMenu:
                case Keys.F14:

                    break;


                case Keys.Return:
                    #region Обработка ENTER
                    if (this.textBoxBucketSlot.Equals(sender))
                    {
                        if (!string.IsNullOrEmpty(KTCommon.Utils.GetText(this.textBoxBucketSlot)))
                        {
                            this.GetBucketSlot(KTCommon.Utils.GetText(this.textBoxBucketSlot));
                        }
                    }
                    if (this.textBoxOfferingCode.Equals(sender))
                    {
                        // Enter on an empty product box opens the product list instead of a
                        // lookup.
                        if (string.IsNullOrEmpty(KTCommon.Utils.GetText(this.textBoxOfferingCode)))
                        {
                            GetOfferingsList();
                        }
                        else
                        {
                            this.GetOfferingWithAddToBucketSlot(KTCommon.Utils.GetText(this.textBoxOfferingCode));
                        }
                    }
                    if (this.textBoxRegularSlot.Equals(sender))
                    {
                        if (!string.IsNullOrEmpty(KTCommon.Utils.GetText(this.textBoxRegularSlot)))
                        {

                            MoveOfferingsToRegularSlot(KTCommon.Utils.GetText(this.textBoxRegularSlot));
                        }
                    }
                    // Enter in either quantity box submits, provided both boxes hold text.
                    if ((this.textBoxQuantity.Equals(sender) || this.textBoxTotalQuantity.Equals(sender)) &&
                        (!string.IsNullOrEmpty(KTCommon.Utils.GetText(this.textBoxQuantity)) &&
                        !string.IsNullOrEmpty(KTCommon.Utils.GetText(this.textBoxTotalQuantity))))
                    {
                        this.AddOfferingToBucketSlot();
                    }
                    #endregion Обработка ENTER

                    break;

                case Keys.Escape:
                    #region Обработка ESCAPE

                    // Escape on the form, or in an empty box other than the slot box, closes the
                    // form, which still asks for confirmation in StoringForm_Closing. The cast
                    // assumes the sender is a TextBox once it is not the form.
                    if ((this.Equals(sender)) || string.IsNullOrEmpty(KTCommon.Utils.GetText((TextBox)sender)))
                    {
                        if (!textBoxRegularSlot.Equals(sender))
                        {
                            this.Close();
                            break;
                        }
                    }

                    if (this.textBoxBucketSlot.Equals(sender))
                    {
                        this.BucketSlot = null;
                    }
                    if (this.textBoxRegularSlot.Equals(sender))
                    {
                        if (KTCommon.Utils.GetText(this.textBoxRegularSlot) == "")
                        {
                            // An empty slot box hides the panel directly, skipping
                            // ShowHideControlsForRegularSlot, so no caption refresh happens.
                            this.panelRegularSlot.Visible = false;
                            Utils.Focus(this.textBoxOfferingCode);
                            break;
                        }
                    }
                    if (this.textBoxOfferingCode.Equals(sender))
                    {
                        this.CurrentOffering = null;
                    }
                   
                    // For a non-empty box, Escape only clears its text. Clearing the product box
                    // also resets the offering through textBoxOfferingCode_TextChanged.
                    KTCommon.Utils.SetText((TextBox)sender, "");

                    break;
                    #endregion Обработка ESCAPE

                case Keys.F3:
                    #region Обработка F3
                    //Выбор продукта

                    this.GetOfferingsList();

                    break;
                    #endregion Обработка F3

                // Task selection is offered only while no task is loaded; a finished task is
                // cleared in the Complete reply handling.
                case Keys.F4:
                    #region Обработка F4
                    //Выбор задания

                    if (this.StoreTask != null)
                    {
                        break;
                    }

                    SelectTaskType();

                    break;
                    #endregion Обработка F4

                // Opens the slot panel by hand, for example to move a partly filled bucket.
                case Keys.F7:
                    #region Обработка F7
                    ShowHideControlsForRegularSlot(true);

                    break;
                    #endregion Обработка F7

                // Loads the next queued product for the bucket; GetStoringOffering checks that a
                // bucket is set.
                case Keys.F8:
                    #region Обработка F8
                    //Выбор продукта в корзину
                    this.GetStoringOffering();

                    break;
                    #endregion Обработка F8

                case Keys.F11:
                    #region Обработка F11
                    MessageBox.Show("Сканирование разблокировано!");
                    break;
                    #endregion Обработка F11

                case Keys.F1:
                    #region Обработка F1
                    //Справка
                    MessageBox.Show("F1 - Справка \nF3 - Просмотр продуктов \nF4 - Выбор задания \nF7 - Отгрузка");

                    break;
                    #endregion Обработка F1
            }
        }


        /// <summary>
        /// Recomputes the total from the pack count. It runs only while this box has focus, so the
        /// text the other handler writes here does not loop back. For example, 3 packs × 6 gives
        /// 18.
        /// </summary>
        private void textBoxQuantity_TextChanged(object sender, EventArgs e)
        {
            if (!(sender as TextBox).Focused || this.CurrentOffering == null)
            {
                return;
            }

            decimal q = Utils.StrToDecimal((sender as TextBox).Text, 0m);
            (sender as TextBox).BackColor = q == 0 ? Color.Red : SystemColors.Window;

            decimal total = q * Utils.StrToDecimal(this.textBoxQuantifier.Text, 1);
            Utils.SetText(this.textBoxTotalQuantity, total);
            // The check reads the total box just written. A valid total is stored on the offering,
            // and an invalid one stores 0 and turns the box red.
            if (this.IsValidOfferingQuantity())
            {
                CurrentOffering.Quantity = (double) total;
                (sender as TextBox).BackColor = SystemColors.Window;
            }
            else
            {
                CurrentOffering.Quantity = 0;
                (sender as TextBox).BackColor = Color.Red;
                Utils.Beep(BeepType.Asterisk);
            }


        }

        /// <summary>
        /// The reverse of textBoxQuantity_TextChanged: packs = total ÷ pack size. For example, 18 ÷
        /// 6 = 3, while 20 ÷ 6 gives a fractional pack count because decimal division is used.
        /// </summary>
        private void textBoxTotalQuantity_TextChanged(object sender, EventArgs e)
        {
            if (!(sender as TextBox).Focused || this.CurrentOffering == null)
                {
                    return;
                }

                decimal q = Utils.StrToDecimal((sender as TextBox).Text, 0m);
                (sender as TextBox).BackColor = q == 0 ? Color.Red : SystemColors.Window;
                decimal packs = q / Utils.StrToDecimal(this.textBoxQuantifier.Text, 1);
                Utils.SetText(this.textBoxQuantity, packs);
                if (this.IsValidOfferingQuantity())
                {
                    CurrentOffering.Quantity = (double) q;
                    (sender as TextBox).BackColor = SystemColors.Window;
                }
                else
                {
                    CurrentOffering.Quantity = 0;
                    (sender as TextBox).BackColor = Color.Red;
                    Utils.Beep(BeepType.Asterisk);
                }
           
        }

        /// <summary>
        /// True when 0 &lt; total ≤ task − bucket − regular slot, computed from the offering
        /// instead of the label. For example, 10 − 3 − 2 = 5 allows totals from just above 0 up to
        /// 5.
        /// </summary>
        private bool IsValidOfferingQuantity()
        {
            decimal q = KTCommon.Utils.StrToDecimal(this.textBoxTotalQuantity.Text, 0m);
            decimal needQ = (decimal)(CurrentOffering.InTask -
                CurrentOffering.OnBucketSlot - CurrentOffering.OnRegularSlot);
            return q > 0 && q <= needQ;
        }

        /// <summary>
        /// Stops the scanning that InitializeScanner started. It restarts once a task is loaded
        /// (StoreTaskChanged, Unknown branch) or on a Terminate reply. Opens the task picker when
        /// no task is set.
        /// </summary>
        private void StoringForm_Load(object sender, EventArgs e)
        {
            if (this.scanner != null) this.scanner.StopScan();
            if (this.StoreTask == null)
            {
                SelectTaskType();
            }
        }

        private void StoringForm_Closing(object sender, CancelEventArgs e)
        {
            try
            {
 
                // The default button is No, so an accidental Enter keeps the form open.
                if (DialogResult.Yes != MessageBox.Show(
                   "Вы действительно желаете выйти?", "Подтверждение", 
                   MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
                {
                    e.Cancel = true;
                }

                else
                {
                    // The scanner is terminated only on confirmed exit; after that scanner is null
                    // and every StartScan call is skipped.
                    if (this.scanner != null) this.scanner.Terminate();
                    this.scanner = null;

                }


            }
            catch (NullReferenceException ex)
            { MessageBox.Show(ex.Message); }
            catch (InvalidCastException ex)
            { MessageBox.Show(ex.Message); }
            catch (Exception ex) { MessageBox.Show(ex.Message); }

        }
        #endregion

        /// <summary>
        /// Emptying the product box while an offering is open drops that offering, which resets the
        /// quantity fields.
        /// </summary>
        private void textBoxOfferingCode_TextChanged(object sender, EventArgs e)
        {

            if (this.CurrentOffering != null &&
                string.IsNullOrEmpty(KTCommon.Utils.GetText((TextBox)sender)))
            {
                this.CurrentOffering = null;
            }
        }

        /// <summary>
        /// Pages through the product list. Left or F9 goes back but stops at page 1 without
        /// refetching. Right or F10 goes forward, and GetOfferingsList steps back again if that
        /// page is empty.
        /// </summary>
        private void gridView_OnCustomKeyDown(object sender, KeyEventArgs e)
        {
            if (this.dataFetcher.Processing == true)
            {
                return;
            }
            switch (e.KeyCode)
            {
                case Keys.F9:
                case Keys.Left:
                    if (--currentPage < 1) { currentPage = 1; return; }

                    this.GetOfferingsList();
                    break;
                case Keys.F10:
                case Keys.Right:
                    currentPage++;

                    this.GetOfferingsList();
                    break;
            }
        }

        /// <summary>
        /// Focus returns to the control the list was bound to.
        /// </summary>
        private void gridView_OnHide(object source)
        {
            Utils.Focus((Control)source);

        }

        /// <summary>
        /// Interprets a selection by the control the list was bound to. Form: the task type.
        /// Product box: the product ID, when no offering is open. Total box: a barcode ID for the
        /// open offering.
        /// </summary>
        private void gridView_OnSelect(int index, string id)
        {
            if (this.gridView.CurrentControl == this)
            {
                if (this.StoreTask == null)
                {
                    this.GetTask(id);
                }
            }
            else if (this.gridView.CurrentControl == this.textBoxOfferingCode)
            {
                if (this.CurrentOffering == null)
                {
                    this.GetOfferingByID(id);
                }
            }
            else if (this.gridView.CurrentControl == this.textBoxTotalQuantity)
            {
                // Switching the barcode keeps the pack count and recomputes the total. For
                // example, 2 packs with a new pack size of 12 give 24. The chosen barcode is also
                // what gets posted with the offering.
                OfferingCode oc = CurrentOffering.Barcodes.Find(code => code.ID == id);
                if (oc != null)
                {
                    CurrentOffering.Barcode = oc;
                    Utils.SetText(textBoxQuantifier, CurrentOffering.Barcode.Quantifier);
                    decimal total = Utils.StrToDecimal(this.textBoxQuantity.Text) * CurrentOffering.Barcode.Quantifier;
                    Utils.SetText(textBoxTotalQuantity, total);
                }
                Utils.Focus(textBoxTotalQuantity);
            }
        }

        private void gridView_OnSelectionChanged(int selectedIndex)
        {

        }

        /// <summary>
        /// Selects the whole text so that typed or scanned input replaces the old value instead of
        /// being appended to it.
        /// </summary>
        private void textBox_GotFocus(object sender, EventArgs e)
        {
            (sender as TextBox).SelectAll();
        }

    }
}
