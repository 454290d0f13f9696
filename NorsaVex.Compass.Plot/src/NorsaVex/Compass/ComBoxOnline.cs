/*
 * Wraps a single WinForms ComboBox in a user control and passes its text, selected index, items,
 * size and enabled state straight through to the inner combo. InitializeComponent wires the
 * combo's SelectedIndexChanged, DropDown and DropDownClosed events to private handlers, which
 * forward them to the matching public delegate fields with the inner ComboBox as sender. A caller
 * receives an event only after assigning a handler to its field; while a field is null the event
 * is dropped.
 */
namespace NorsaVex.Compass
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class ComBoxOnline : UserControl
    {
        private IContainer components;
        private ComboBox comboBox1;
        /// <summary>
        /// These are plain delegate fields, not events, so any holder can assign, replace or invoke
        /// them; each forwarder checks for null before it calls one.
        /// </summary>
        public EventHandler SelectedIndexChangedEvent;
        public EventHandler DropDownClosedEvent;
        public EventHandler DropDownEvent;

        public ComBoxOnline()
        {
            this.InitializeComponent();
        }

        public void AddRangItems(string[] items)
        {
            this.comboBox1.Items.AddRange(items);
        }

        public string ComboText
        {
            get
            {
                return this.comboBox1.Text;
            }
            set
            {
                this.comboBox1.Text = value;
            }
        }

        public int ComboIndex
        {
            get
            {
                return this.comboBox1.SelectedIndex;
            }
            set
            {
                // ComboBox throws ArgumentOutOfRangeException for values below -1 or at or beyond
                // Items.Count; a valid change raises SelectedIndexChanged, which then reaches
                // SelectedIndexChangedEvent.
                this.comboBox1.SelectedIndex = value;
            }
        }

        public void Clear()
        {
            this.comboBox1.Items.Clear();
        }


        public Size ComboSize
        {
            set
            {
                this.comboBox1.Size = value;
            }
        }

        public bool ComboEnabled
        {
            set
            {
                this.comboBox1.Enabled = value;
            }
        }

        private void combo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.SelectedIndexChangedEvent != null)
            {
                SelectedIndexChangedEvent(sender, e);
            }
        }

        private void combo_DropDown(object sender, EventArgs e)
        {
            if (this.DropDownEvent != null)
            {
                DropDownEvent(sender, e);
            }
        }

        private void combo_DropDownClosed(object sender, EventArgs e)
        {
            if (this.DropDownClosedEvent != null)
            {
                DropDownClosedEvent(sender, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(5, 0);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(70, 21);
            this.comboBox1.TabIndex = 0;
            this.comboBox1.SelectedIndexChanged += new System.EventHandler(combo_SelectedIndexChanged);
            this.comboBox1.DropDown += new System.EventHandler(combo_DropDown);
            this.comboBox1.DropDownClosed += new System.EventHandler(combo_DropDownClosed);
            // 
            // ComBoxOnline
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.comboBox1);
            this.Name = "ComBoxOnline";
            this.Size = new System.Drawing.Size(75, 21);
            this.ResumeLayout(false);

        }

    }
}
