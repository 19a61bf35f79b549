namespace LANNOLOR.Amelia.ResultView.Views {
    partial class ResultTreeView {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.animationBar1 = new LANNOLOR.ResultPresenter.ResultTocControl.AnimationBar();
            this.tsFileControl1 = new LANNOLOR.ResultPresenter.ResultTocControl.TsFileControl();
            this.SuspendLayout();
            // 
            // animationBar1
            // 
            this.animationBar1.AutoSize = true;
            this.animationBar1.AxisTimeNum = 0;
            this.animationBar1.Location = new System.Drawing.Point(0, 0);
            this.animationBar1.Name = "animationBar1";
            this.animationBar1.Size = new System.Drawing.Size(342, 25);
            this.animationBar1.TabIndex = 7;
            // 
            // tsFileControl1
            // 
            this.tsFileControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tsFileControl1.Location = new System.Drawing.Point(0, 0);
            this.tsFileControl1.Name = "tsFileControl1";
            this.tsFileControl1.Size = new System.Drawing.Size(293, 499);
            this.tsFileControl1.TabIndex = 9;
            this.tsFileControl1.Load += new System.EventHandler(this.tsFileControl1_Load);
            // 
            // ResultTreeView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tsFileControl1);
            this.Controls.Add(this.animationBar1);
            this.Name = "ResultTreeView";
            this.Size = new System.Drawing.Size(293, 499);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private LANNOLOR.ResultPresenter.ResultTocControl.AnimationBar animationBar1;
        private LANNOLOR.ResultPresenter.ResultTocControl.TsFileControl tsFileControl1;
    }
}
