/*
 * Exports a range of animation steps from a result map view to an AVI file. The constructor bounds
 * the numeric inputs by the animation service's step count, and the browse button fills in the
 * file name. The save handler checks the inputs, then for each chosen step moves the shared
 * animation, renders the map view into a 24-bit bitmap and appends it as a video frame. On success
 * the form closes; on failure the file is closed and an error is shown.
 */
using System;
using System.Windows.Forms;
using LANNOLOR.Amelia.ResultView.Views;

namespace LANNOLOR.Amelia.ResultView.UtilTools
{
    public class SaveAviFileForm : Form
    {
        /// <summary>
        /// Supplies the capture rectangle and draws each frame; the save loop needs both.
        /// </summary>
        private readonly ResultMapView _resultMapView;
        private System.ComponentModel.IContainer components;
        private GroupBox groupBoxAnimProps;
        private NumericUpDown numericUpDownSaveEvery;
        private Label labelSaveEvery;
        private NumericUpDown numericUpDownEndTS;
        private NumericUpDown numericUpDownStartTS;
        private Label labelEndTS;
        private Label labelStartTS;
        private GroupBox groupBoxAviProps;
        private CheckBox checkBoxDataCompression;
        private NumericUpDown numericUpDownFPS;
        private Label labelFramesPerSecond;
        private Button buttonAviSelect;
        private TextBox textBoxAviFileName;
        private Label labelAviFileName;
        private GroupBox groupBoxProgress;
        private ProgressBar progressBar1;
        private Button buttonSaveAvi;
        private Button buttonCancel;

        public SaveAviFileForm(ResultMapView resultMapView)
        {
            _resultMapView = resultMapView;

            InitializeComponent();

            numericUpDownFPS.Value = 4;
            numericUpDownFPS.Minimum = 1;
            numericUpDownFPS.Maximum = 10;

            numericUpDownStartTS.Minimum = 1;
            // Start is capped one below the step count but never under 1, so a count of 0 or 1
            // still leaves a range; with 10 steps, start runs 1..9.
            numericUpDownStartTS.Maximum = (ResultPresenter.ResultTocControl.Interface.AnimateService.Instance.StepsCount <= 1) ? 1 : ResultPresenter.ResultTocControl.Interface.AnimateService.Instance.StepsCount-1;
            numericUpDownStartTS.Value = 1;

            numericUpDownEndTS.Minimum = 1;
            numericUpDownEndTS.Maximum = (ResultPresenter.ResultTocControl.Interface.AnimateService.Instance.StepsCount);
            // End defaults to the last step, so the whole run is exported unless the user narrows
            // it.
            numericUpDownEndTS.Value = (ResultPresenter.ResultTocControl.Interface.AnimateService.Instance.StepsCount);

            numericUpDownSaveEvery.Minimum = 1;
            numericUpDownSaveEvery.Maximum = 20;
            numericUpDownSaveEvery.Value = 1;

            checkBoxDataCompression.Checked = true;
        }

        private void buttonAviSelect_Click(object sender, EventArgs e)
        {
            var saveFileDialog = new SaveFileDialog
                                 {
                                     OverwritePrompt = true,
                                     CheckPathExists = true,
                                     DefaultExt = "avi",
                                     Filter = Properties.Resources.AviFileFilter
                                 };
            if (saveFileDialog.ShowDialog() != DialogResult.OK)
                return;

            textBoxAviFileName.Text = saveFileDialog.FileName;
        }

        private void buttonSaveAvi_Click(object sender, EventArgs e)
        {
            // Text is checked because a cleared box still keeps its last Value.
            if (numericUpDownEndTS.Text == "" || numericUpDownStartTS.Text == "" ||
                numericUpDownFPS.Text == "" || numericUpDownSaveEvery.Text == "")
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.NumericFieldError);
                return;
            }
            if ((int)(numericUpDownEndTS.Value) < (int)(numericUpDownStartTS.Value))
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.TimeStepError);
                return;
            }
            if (string.IsNullOrEmpty(textBoxAviFileName.Text) || 
                textBoxAviFileName.Text.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0)
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.FilePathNameError);
                return;
            }

            AviFile.AviManager aviManager = null;
            try
            {
                var animRectangle = _resultMapView.GetAnimationRectangle();
                
                aviManager = 
                    new AviFile.AviManager(textBoxAviFileName.Text, false);

                // The buffer size is width × height × 3 bytes, one byte per channel in 24bpp RGB;
                // for example 640×480 gives 921,600.
                var stream = 
                    aviManager.AddVideoStream(checkBoxDataCompression.Checked, (double)(numericUpDownFPS.Value), animRectangle.Width * animRectangle.Height * 3, animRectangle.Width, animRectangle.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                
                progressBar1.Minimum = 1;
                // Max is one more than the frame count; start 1, end 10, every 3 gives 2 + 9/3 =
                // 5, and the loop visits indices 0, 3, 6 and 9, raising Value from 1 to 5.
                progressBar1.Maximum = 2 + ((int)(numericUpDownEndTS.Value) - (int)(numericUpDownStartTS.Value)) / (int)(numericUpDownSaveEvery.Value);
                progressBar1.Value = 1;

                // The user's steps count from 1, while the loop index is one lower, so start 1
                // becomes index 0 and end N stops at index N-1.
                var currentStep = (int)(numericUpDownStartTS.Value) - 1;
                
                while (currentStep < (int)numericUpDownEndTS.Value)
                {
                    // The step must move before drawing, or the frame shows the previous step.
                    ResultPresenter.ResultTocControl.Interface.AnimateService.Instance.OnStepMoved(currentStep);

                    var animbmp = new System.Drawing.Bitmap(animRectangle.Width, animRectangle.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    _resultMapView.DrawToBitmap(animbmp);
                    stream.AddFrame(animbmp);
                    animbmp.Dispose();
                    progressBar1.Value += 1;

                    currentStep += (int)numericUpDownSaveEvery.Value;
                }
                aviManager.Close();
            }
            catch (Exception ex)
            {
                // On failure the file is closed and the dialog stays open so the user can change
                // settings and retry.
                if (aviManager != null)
                    aviManager.Close();
                System.Windows.Forms.MessageBox.Show(Properties.Resources.AviSaveError + " " + ex.Message);
                return;
            }
            // Reached only on success; the catch block returns first.
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            groupBoxAnimProps = new GroupBox();
            numericUpDownSaveEvery = new NumericUpDown();
            labelSaveEvery = new Label();
            numericUpDownEndTS = new NumericUpDown();
            numericUpDownStartTS = new NumericUpDown();
            labelEndTS = new Label();
            labelStartTS = new Label();
            groupBoxAviProps = new GroupBox();
            checkBoxDataCompression = new CheckBox();
            numericUpDownFPS = new NumericUpDown();
            labelFramesPerSecond = new Label();
            buttonAviSelect = new Button();
            textBoxAviFileName = new TextBox();
            labelAviFileName = new Label();
            groupBoxProgress = new GroupBox();
            progressBar1 = new ProgressBar();
            buttonSaveAvi = new Button();
            buttonCancel = new Button();
            groupBoxAnimProps.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(numericUpDownSaveEvery)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(numericUpDownEndTS)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(numericUpDownStartTS)).BeginInit();
            groupBoxAviProps.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(numericUpDownFPS)).BeginInit();
            groupBoxProgress.SuspendLayout();
            SuspendLayout();
            // 
            // groupBoxAnimProps
            // 
            groupBoxAnimProps.Controls.Add(numericUpDownSaveEvery);
            groupBoxAnimProps.Controls.Add(labelSaveEvery);
            groupBoxAnimProps.Controls.Add(numericUpDownEndTS);
            groupBoxAnimProps.Controls.Add(numericUpDownStartTS);
            groupBoxAnimProps.Controls.Add(labelEndTS);
            groupBoxAnimProps.Controls.Add(labelStartTS);
            groupBoxAnimProps.Location = new System.Drawing.Point(12, 12);
            groupBoxAnimProps.Name = "groupBoxAnimProps";
            groupBoxAnimProps.Size = new System.Drawing.Size(393, 103);
            groupBoxAnimProps.TabIndex = 0;
            groupBoxAnimProps.TabStop = false;
            groupBoxAnimProps.Text = "Animation properties";
            // 
            // numericUpDownSaveEvery
            // 
            numericUpDownSaveEvery.Location = new System.Drawing.Point(110, 71);
            numericUpDownSaveEvery.Name = "numericUpDownSaveEvery";
            numericUpDownSaveEvery.Size = new System.Drawing.Size(80, 20);
            numericUpDownSaveEvery.TabIndex = 5;
            // 
            // labelSaveEvery
            // 
            labelSaveEvery.AutoSize = true;
            labelSaveEvery.Location = new System.Drawing.Point(6, 73);
            labelSaveEvery.Name = "labelSaveEvery";
            labelSaveEvery.Size = new System.Drawing.Size(61, 13);
            labelSaveEvery.TabIndex = 4;
            labelSaveEvery.Text = "Save every";
            // 
            // numericUpDownEndTS
            // 
            numericUpDownEndTS.Location = new System.Drawing.Point(110, 45);
            numericUpDownEndTS.Name = "numericUpDownEndTS";
            numericUpDownEndTS.Size = new System.Drawing.Size(80, 20);
            numericUpDownEndTS.TabIndex = 3;
            // 
            // numericUpDownStartTS
            // 
            numericUpDownStartTS.Location = new System.Drawing.Point(110, 19);
            numericUpDownStartTS.Name = "numericUpDownStartTS";
            numericUpDownStartTS.Size = new System.Drawing.Size(80, 20);
            numericUpDownStartTS.TabIndex = 2;
            // 
            // labelEndTS
            // 
            labelEndTS.AutoSize = true;
            labelEndTS.Location = new System.Drawing.Point(6, 47);
            labelEndTS.Name = "labelEndTS";
            labelEndTS.Size = new System.Drawing.Size(85, 13);
            labelEndTS.TabIndex = 1;
            labelEndTS.Text = "Ending time step";
            // 
            // labelStartTS
            // 
            labelStartTS.AutoSize = true;
            labelStartTS.Location = new System.Drawing.Point(6, 21);
            labelStartTS.Name = "labelStartTS";
            labelStartTS.Size = new System.Drawing.Size(88, 13);
            labelStartTS.TabIndex = 0;
            labelStartTS.Text = "Starting time step";
            // 
            // groupBoxAviProps
            // 
            groupBoxAviProps.Controls.Add(checkBoxDataCompression);
            groupBoxAviProps.Controls.Add(numericUpDownFPS);
            groupBoxAviProps.Controls.Add(labelFramesPerSecond);
            groupBoxAviProps.Controls.Add(buttonAviSelect);
            groupBoxAviProps.Controls.Add(textBoxAviFileName);
            groupBoxAviProps.Controls.Add(labelAviFileName);
            groupBoxAviProps.Location = new System.Drawing.Point(12, 121);
            groupBoxAviProps.Name = "groupBoxAviProps";
            groupBoxAviProps.Size = new System.Drawing.Size(393, 99);
            groupBoxAviProps.TabIndex = 1;
            groupBoxAviProps.TabStop = false;
            groupBoxAviProps.Text = "AVI file properties";
            // 
            // checkBoxDataCompression
            // 
            checkBoxDataCompression.AutoSize = true;
            checkBoxDataCompression.Location = new System.Drawing.Point(9, 71);
            checkBoxDataCompression.Name = "checkBoxDataCompression";
            checkBoxDataCompression.Size = new System.Drawing.Size(131, 17);
            checkBoxDataCompression.TabIndex = 5;
            checkBoxDataCompression.Text = "Use data compression";
            checkBoxDataCompression.UseVisualStyleBackColor = true;
            // 
            // numericUpDownFPS
            // 
            numericUpDownFPS.Location = new System.Drawing.Point(110, 45);
            numericUpDownFPS.Name = "numericUpDownFPS";
            numericUpDownFPS.Size = new System.Drawing.Size(80, 20);
            numericUpDownFPS.TabIndex = 4;
            // 
            // labelFramesPerSecond
            // 
            labelFramesPerSecond.AutoSize = true;
            labelFramesPerSecond.Location = new System.Drawing.Point(6, 47);
            labelFramesPerSecond.Name = "labelFramesPerSecond";
            labelFramesPerSecond.Size = new System.Drawing.Size(97, 13);
            labelFramesPerSecond.TabIndex = 3;
            labelFramesPerSecond.Text = "Frames per second";
            // 
            // buttonAviSelect
            // 
            buttonAviSelect.Location = new System.Drawing.Point(354, 17);
            buttonAviSelect.Name = "buttonAviSelect";
            buttonAviSelect.Size = new System.Drawing.Size(26, 23);
            buttonAviSelect.TabIndex = 2;
            buttonAviSelect.Text = "...";
            buttonAviSelect.UseVisualStyleBackColor = true;
            buttonAviSelect.Click += buttonAviSelect_Click;
            // 
            // textBoxAviFileName
            // 
            textBoxAviFileName.Location = new System.Drawing.Point(110, 19);
            textBoxAviFileName.Name = "textBoxAviFileName";
            textBoxAviFileName.Size = new System.Drawing.Size(242, 20);
            textBoxAviFileName.TabIndex = 1;
            // 
            // labelAviFileName
            // 
            labelAviFileName.AutoSize = true;
            labelAviFileName.Location = new System.Drawing.Point(6, 22);
            labelAviFileName.Name = "labelAviFileName";
            labelAviFileName.Size = new System.Drawing.Size(69, 13);
            labelAviFileName.TabIndex = 0;
            labelAviFileName.Text = "AVI file name";
            // 
            // groupBoxProgress
            // 
            groupBoxProgress.Controls.Add(progressBar1);
            groupBoxProgress.Location = new System.Drawing.Point(12, 226);
            groupBoxProgress.Name = "groupBoxProgress";
            groupBoxProgress.Size = new System.Drawing.Size(393, 54);
            groupBoxProgress.TabIndex = 2;
            groupBoxProgress.TabStop = false;
            groupBoxProgress.Text = "AVI file creation progress";
            // 
            // progressBar1
            // 
            progressBar1.Location = new System.Drawing.Point(9, 19);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new System.Drawing.Size(371, 23);
            progressBar1.TabIndex = 0;
            // 
            // buttonSaveAvi
            // 
            buttonSaveAvi.Location = new System.Drawing.Point(411, 12);
            buttonSaveAvi.Name = "buttonSaveAvi";
            buttonSaveAvi.Size = new System.Drawing.Size(75, 23);
            buttonSaveAvi.TabIndex = 3;
            buttonSaveAvi.Text = "Save AVI";
            buttonSaveAvi.UseVisualStyleBackColor = true;
            buttonSaveAvi.Click += buttonSaveAvi_Click;
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(411, 41);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 4;
            buttonCancel.Text = "Close";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += buttonCancel_Click;
            // 
            // SaveAviFileForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(497, 292);
            Controls.Add(buttonCancel);
            Controls.Add(buttonSaveAvi);
            Controls.Add(groupBoxProgress);
            Controls.Add(groupBoxAviProps);
            Controls.Add(groupBoxAnimProps);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SaveAviFileForm";
            ShowIcon = false;
            Text = "Save animation to AVI File";
            groupBoxAnimProps.ResumeLayout(false);
            groupBoxAnimProps.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(numericUpDownSaveEvery)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(numericUpDownEndTS)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(numericUpDownStartTS)).EndInit();
            groupBoxAviProps.ResumeLayout(false);
            groupBoxAviProps.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(numericUpDownFPS)).EndInit();
            groupBoxProgress.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
