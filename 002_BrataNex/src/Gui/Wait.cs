using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrataNex.Gui
{
    public class Wait:Form      
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ProgressBar progressBar1;
       

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(48, 12);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(328, 24);
            this.progressBar1.TabIndex = 0;
            // 
            // Wait
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(402, 53);
            this.Controls.Add(this.progressBar1);
            this.Name = "Wait";
            this.Text = "Wait";
            this.ResumeLayout(false);
          
        }
        #endregion
        public Wait()
        {
            InitializeComponent();
            progressBar1.Minimum = 0;
            // With a maximum of one billion, loop() sets and repaints the bar that many times on
            // the calling thread; it handles the window's messages at each step, so the run ends
            // when the user closes the window.
            progressBar1.Maximum = 1000000000;

        }
        /// <summary>
        /// Steps the bar from 0 up to Maximum − 1 and forces a repaint at each step. It runs
        /// synchronously, until the end or until the window is closed.
        /// </summary>
        public void loop()
        {

            for (int j = 0; j < progressBar1.Maximum && Visible; j++)
            {
                progressBar1.Value = j;
                progressBar1.Refresh();
                Application.DoEvents();
            }
             
            
            
        }

     

    }
   
}
