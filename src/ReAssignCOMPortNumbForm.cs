/*
 * A window lets the user pick a port from one drop-down and a free port from another, then passes
 * both to ReadWriteArb. On Load and after each change, loadLists builds a fresh ReadWriteArb and
 * refills both drop-downs and the in-use list from its three getters. Each click handler therefore
 * works on new ReadWriteArb objects and keeps no port state of its own between calls.
 */
using System;
using System.Windows.Forms;

namespace ReAssignCOMPortNumb
{
    public class ReAssignCOMPortNumb : Form
    {
        /// <summary>
        /// InitializeComponent hooks ReAssignCOMPortNumb_Load to Load, so the lists are filled when
        /// the window is first shown, not in the constructor.
        /// </summary>
        public ReAssignCOMPortNumb()
        {
            InitializeComponent();
        }

        private void ReAssignCOMPortNumb_Load(object sender, EventArgs e)
        {
            loadLists();
        }

        // Loads the FTDIBUS ports, the free ports and the ports in use from a new ReadWriteArb
        private void loadLists()
        {
            ReadWriteArb readWriteArb = new ReadWriteArb();
            // The items are copied out of each list before the next call
            comboBoxCurrPort.Items.Clear();
            comboBoxCurrPort.Items.AddRange(readWriteArb.getCOMNumb().ToArray());
            comboBoxNewPort.Items.Clear();
            comboBoxNewPort.Items.AddRange(readWriteArb.getAvailPort().ToArray());
            listBoxUsedPorts.Items.Clear();
            listBoxUsedPorts.Items.AddRange(readWriteArb.getnotAvailPort().ToArray());
        }

        // Gives the chosen FTDIBUS port the chosen free port
        private void buttonChange_Click(object sender, EventArgs e)
        {
            // SelectedItem stays null until the user picks an item, and then nothing is written;
            // the modal message box blocks until it is dismissed.
            if (comboBoxCurrPort.SelectedItem == null || comboBoxNewPort.SelectedItem == null)
            {
                MessageBox.Show("Choose the port to change and the new port.", "ReAssign COM Port Number");
                return;
            }
            string currCOMPort = comboBoxCurrPort.SelectedItem.ToString();
            string newComPort = comboBoxNewPort.SelectedItem.ToString();
            ReadWriteArb readWriteArb = new ReadWriteArb();
            // The two calls take their arguments in opposite order: setStringCOM gets the current
            // port first, while setComDBValue gets the new port first.
            readWriteArb.setStringCOM(currCOMPort, newComPort);
            readWriteArb.setComDBValue(newComPort, currCOMPort);
            // Rereading moves the old port into the free list and the new port into the in-use
            // list.
            loadLists();
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            this.labelCurrPort = new System.Windows.Forms.Label();
            this.comboBoxCurrPort = new System.Windows.Forms.ComboBox();
            this.labelNewPort = new System.Windows.Forms.Label();
            this.comboBoxNewPort = new System.Windows.Forms.ComboBox();
            this.labelUsedPorts = new System.Windows.Forms.Label();
            this.listBoxUsedPorts = new System.Windows.Forms.ListBox();
            this.buttonChange = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelCurrPort
            // 
            this.labelCurrPort.AutoSize = true;
            this.labelCurrPort.Location = new System.Drawing.Point(12, 15);
            this.labelCurrPort.Name = "labelCurrPort";
            this.labelCurrPort.Size = new System.Drawing.Size(81, 13);
            this.labelCurrPort.TabIndex = 0;
            this.labelCurrPort.Text = "Port to change:";
            // 
            // comboBoxCurrPort
            // 
            this.comboBoxCurrPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCurrPort.FormattingEnabled = true;
            this.comboBoxCurrPort.Location = new System.Drawing.Point(110, 12);
            this.comboBoxCurrPort.Name = "comboBoxCurrPort";
            this.comboBoxCurrPort.Size = new System.Drawing.Size(200, 21);
            this.comboBoxCurrPort.TabIndex = 1;
            // 
            // labelNewPort
            // 
            this.labelNewPort.AutoSize = true;
            this.labelNewPort.Location = new System.Drawing.Point(12, 45);
            this.labelNewPort.Name = "labelNewPort";
            this.labelNewPort.Size = new System.Drawing.Size(55, 13);
            this.labelNewPort.TabIndex = 2;
            this.labelNewPort.Text = "New port:";
            // 
            // comboBoxNewPort
            // 
            this.comboBoxNewPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxNewPort.FormattingEnabled = true;
            this.comboBoxNewPort.Location = new System.Drawing.Point(110, 42);
            this.comboBoxNewPort.Name = "comboBoxNewPort";
            this.comboBoxNewPort.Size = new System.Drawing.Size(200, 21);
            this.comboBoxNewPort.TabIndex = 3;
            // 
            // labelUsedPorts
            // 
            this.labelUsedPorts.AutoSize = true;
            this.labelUsedPorts.Location = new System.Drawing.Point(12, 75);
            this.labelUsedPorts.Name = "labelUsedPorts";
            this.labelUsedPorts.Size = new System.Drawing.Size(72, 13);
            this.labelUsedPorts.TabIndex = 4;
            this.labelUsedPorts.Text = "Ports in use:";
            // 
            // listBoxUsedPorts
            // 
            this.listBoxUsedPorts.FormattingEnabled = true;
            this.listBoxUsedPorts.Location = new System.Drawing.Point(110, 72);
            this.listBoxUsedPorts.Name = "listBoxUsedPorts";
            this.listBoxUsedPorts.Size = new System.Drawing.Size(200, 95);
            this.listBoxUsedPorts.TabIndex = 5;
            // 
            // buttonChange
            // 
            this.buttonChange.Location = new System.Drawing.Point(235, 178);
            this.buttonChange.Name = "buttonChange";
            this.buttonChange.Size = new System.Drawing.Size(75, 23);
            this.buttonChange.TabIndex = 6;
            this.buttonChange.Text = "Change";
            this.buttonChange.UseVisualStyleBackColor = true;
            this.buttonChange.Click += new System.EventHandler(this.buttonChange_Click);
            // 
            // ReAssignCOMPortNumb
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(324, 213);
            this.Controls.Add(this.labelCurrPort);
            this.Controls.Add(this.comboBoxCurrPort);
            this.Controls.Add(this.labelNewPort);
            this.Controls.Add(this.comboBoxNewPort);
            this.Controls.Add(this.labelUsedPorts);
            this.Controls.Add(this.listBoxUsedPorts);
            this.Controls.Add(this.buttonChange);
            this.Name = "ReAssignCOMPortNumb";
            this.Text = "ReAssign COM Port Number";
            this.Load += new System.EventHandler(this.ReAssignCOMPortNumb_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Tests find these controls by the Name strings set in InitializeComponent, so renaming
        /// one means changing both.
        /// </summary>
        private System.Windows.Forms.Label labelCurrPort;
        private System.Windows.Forms.ComboBox comboBoxCurrPort;
        private System.Windows.Forms.Label labelNewPort;
        private System.Windows.Forms.ComboBox comboBoxNewPort;
        private System.Windows.Forms.Label labelUsedPorts;
        private System.Windows.Forms.ListBox listBoxUsedPorts;
        private System.Windows.Forms.Button buttonChange;
    }
}
