namespace CwOpcUaEndpoint
{
    partial class Config
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Config));
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.splitParOPC = new System.Windows.Forms.SplitContainer();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.splitPar = new System.Windows.Forms.SplitContainer();
            this.treePar = new System.Windows.Forms.TreeView();
            this.imageList16 = new System.Windows.Forms.ImageList(this.components);
            this.propertyPar = new System.Windows.Forms.PropertyGrid();
            this.label3 = new System.Windows.Forms.Label();
            this.splitOPC = new System.Windows.Forms.SplitContainer();
            this.propertyOPC = new System.Windows.Forms.PropertyGrid();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.toolAddToPAR = new System.Windows.Forms.ToolStripButton();
            this.toolToggleCheckBoxes = new System.Windows.Forms.ToolStripButton();
            this.toolAddAll = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton7 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton5 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolAddGroup = new System.Windows.Forms.ToolStripButton();
            this.toolDeleteGroup = new System.Windows.Forms.ToolStripButton();
            this.toolDeleteItem = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton9 = new System.Windows.Forms.ToolStripButton();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.saveFileDialogPar = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialogPar = new System.Windows.Forms.OpenFileDialog();
            this.treeOPC = new TreeViewDisDclick();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitParOPC)).BeginInit();
            this.splitParOPC.Panel1.SuspendLayout();
            this.splitParOPC.Panel2.SuspendLayout();
            this.splitParOPC.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitPar)).BeginInit();
            this.splitPar.Panel1.SuspendLayout();
            this.splitPar.Panel2.SuspendLayout();
            this.splitPar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitOPC)).BeginInit();
            this.splitOPC.Panel1.SuspendLayout();
            this.splitOPC.Panel2.SuspendLayout();
            this.splitOPC.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            resources.ApplyResources(this.toolStripContainer1, "toolStripContainer1");
            // 
            // toolStripContainer1.BottomToolStripPanel
            // 
            resources.ApplyResources(this.toolStripContainer1.BottomToolStripPanel, "toolStripContainer1.BottomToolStripPanel");
            this.toolStripContainer1.BottomToolStripPanelVisible = false;
            // 
            // toolStripContainer1.ContentPanel
            // 
            resources.ApplyResources(this.toolStripContainer1.ContentPanel, "toolStripContainer1.ContentPanel");
            this.toolStripContainer1.ContentPanel.Controls.Add(this.splitParOPC);
            // 
            // toolStripContainer1.LeftToolStripPanel
            // 
            resources.ApplyResources(this.toolStripContainer1.LeftToolStripPanel, "toolStripContainer1.LeftToolStripPanel");
            this.toolStripContainer1.LeftToolStripPanelVisible = false;
            this.toolStripContainer1.Name = "toolStripContainer1";
            // 
            // toolStripContainer1.RightToolStripPanel
            // 
            resources.ApplyResources(this.toolStripContainer1.RightToolStripPanel, "toolStripContainer1.RightToolStripPanel");
            this.toolStripContainer1.RightToolStripPanelVisible = false;
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            resources.ApplyResources(this.toolStripContainer1.TopToolStripPanel, "toolStripContainer1.TopToolStripPanel");
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // splitParOPC
            // 
            resources.ApplyResources(this.splitParOPC, "splitParOPC");
            this.splitParOPC.Name = "splitParOPC";
            // 
            // splitParOPC.Panel1
            // 
            resources.ApplyResources(this.splitParOPC.Panel1, "splitParOPC.Panel1");
            this.splitParOPC.Panel1.Controls.Add(this.label2);
            this.splitParOPC.Panel1.Controls.Add(this.label1);
            this.splitParOPC.Panel1.Controls.Add(this.splitPar);
            // 
            // splitParOPC.Panel2
            // 
            resources.ApplyResources(this.splitParOPC.Panel2, "splitParOPC.Panel2");
            this.splitParOPC.Panel2.Controls.Add(this.label3);
            this.splitParOPC.Panel2.Controls.Add(this.splitOPC);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // splitPar
            // 
            resources.ApplyResources(this.splitPar, "splitPar");
            this.splitPar.Name = "splitPar";
            // 
            // splitPar.Panel1
            // 
            resources.ApplyResources(this.splitPar.Panel1, "splitPar.Panel1");
            this.splitPar.Panel1.Controls.Add(this.treePar);
            // 
            // splitPar.Panel2
            // 
            resources.ApplyResources(this.splitPar.Panel2, "splitPar.Panel2");
            this.splitPar.Panel2.Controls.Add(this.propertyPar);
            this.splitPar.TabStop = false;
            // 
            // treePar
            // 
            resources.ApplyResources(this.treePar, "treePar");
            this.treePar.HideSelection = false;
            this.treePar.ImageList = this.imageList16;
            this.treePar.ItemHeight = 18;
            this.treePar.Name = "treePar";
            this.treePar.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treePar_BeforeExpand);
            this.treePar.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treePar_AfterSelect);
            this.treePar.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treePar_KeyDown);
            // 
            // imageList16
            // 
            this.imageList16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList16.ImageStream")));
            this.imageList16.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList16.Images.SetKeyName(0, "notmonitored.ico");
            this.imageList16.Images.SetKeyName(1, "monitored.png");
            // 
            // propertyPar
            // 
            resources.ApplyResources(this.propertyPar, "propertyPar");
            this.propertyPar.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.propertyPar.Name = "propertyPar";
            this.propertyPar.ToolbarVisible = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // splitOPC
            // 
            resources.ApplyResources(this.splitOPC, "splitOPC");
            this.splitOPC.Name = "splitOPC";
            // 
            // splitOPC.Panel1
            // 
            resources.ApplyResources(this.splitOPC.Panel1, "splitOPC.Panel1");
            this.splitOPC.Panel1.Controls.Add(this.treeOPC);
            // 
            // splitOPC.Panel2
            // 
            resources.ApplyResources(this.splitOPC.Panel2, "splitOPC.Panel2");
            this.splitOPC.Panel2.Controls.Add(this.propertyOPC);
            this.splitOPC.Panel2.Controls.Add(this.toolStrip2);
            this.splitOPC.TabStop = false;
            // 
            // propertyOPC
            // 
            resources.ApplyResources(this.propertyOPC, "propertyOPC");
            this.propertyOPC.Name = "propertyOPC";
            this.propertyOPC.ToolbarVisible = false;
            // 
            // toolStrip2
            // 
            resources.ApplyResources(this.toolStrip2, "toolStrip2");
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolAddToPAR,
            this.toolToggleCheckBoxes,
            this.toolAddAll});
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Stretch = true;
            // 
            // toolAddToPAR
            // 
            resources.ApplyResources(this.toolAddToPAR, "toolAddToPAR");
            this.toolAddToPAR.Image = global::CwOpcUaEndpoint.Properties.Resources.SyncTreeItem;
            this.toolAddToPAR.Name = "toolAddToPAR";
            this.toolAddToPAR.Click += new System.EventHandler(this.toolAddToPAR_Click);
            // 
            // toolToggleCheckBoxes
            // 
            resources.ApplyResources(this.toolToggleCheckBoxes, "toolToggleCheckBoxes");
            this.toolToggleCheckBoxes.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolToggleCheckBoxes.Image = global::CwOpcUaEndpoint.Properties.Resources.Properties;
            this.toolToggleCheckBoxes.Name = "toolToggleCheckBoxes";
            this.toolToggleCheckBoxes.Click += new System.EventHandler(this.toolToggleCheckBoxes_Click);
            // 
            // toolAddAll
            // 
            resources.ApplyResources(this.toolAddAll, "toolAddAll");
            this.toolAddAll.Image = global::CwOpcUaEndpoint.Properties.Resources.SyncTreeItem1;
            this.toolAddAll.Name = "toolAddAll";
            this.toolAddAll.Click += new System.EventHandler(this.toolAddAll_Click);
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton1,
            this.toolStripButton7,
            this.toolStripButton3,
            this.toolStripButton2,
            this.toolStripSeparator1,
            this.toolStripButton5,
            this.toolStripButton4,
            this.toolStripSeparator2,
            this.toolAddGroup,
            this.toolDeleteGroup,
            this.toolDeleteItem,
            this.toolStripSeparator3,
            this.toolStripButton9});
            this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Stretch = true;
            // 
            // toolStripButton1
            // 
            resources.ApplyResources(this.toolStripButton1, "toolStripButton1");
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripButton7
            // 
            resources.ApplyResources(this.toolStripButton7, "toolStripButton7");
            this.toolStripButton7.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton7.Name = "toolStripButton7";
            this.toolStripButton7.Click += new System.EventHandler(this.toolStripButton7_Click);
            // 
            // toolStripButton3
            // 
            resources.ApplyResources(this.toolStripButton3, "toolStripButton3");
            this.toolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Click += new System.EventHandler(this.toolStripButton3_Click);
            // 
            // toolStripButton2
            // 
            resources.ApplyResources(this.toolStripButton2, "toolStripButton2");
            this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
            // 
            // toolStripSeparator1
            // 
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // toolStripButton5
            // 
            resources.ApplyResources(this.toolStripButton5, "toolStripButton5");
            this.toolStripButton5.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton5.Name = "toolStripButton5";
            this.toolStripButton5.Click += new System.EventHandler(this.toolStripButton5_Click);
            // 
            // toolStripButton4
            // 
            resources.ApplyResources(this.toolStripButton4, "toolStripButton4");
            this.toolStripButton4.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.Click += new System.EventHandler(this.toolStripButton4_Click);
            // 
            // toolStripSeparator2
            // 
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // toolAddGroup
            // 
            resources.ApplyResources(this.toolAddGroup, "toolAddGroup");
            this.toolAddGroup.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolAddGroup.Name = "toolAddGroup";
            this.toolAddGroup.Click += new System.EventHandler(this.toolAddGroup_Click);
            // 
            // toolDeleteGroup
            // 
            resources.ApplyResources(this.toolDeleteGroup, "toolDeleteGroup");
            this.toolDeleteGroup.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolDeleteGroup.Name = "toolDeleteGroup";
            this.toolDeleteGroup.Click += new System.EventHandler(this.toolDeleteGroup_Click);
            // 
            // toolDeleteItem
            // 
            resources.ApplyResources(this.toolDeleteItem, "toolDeleteItem");
            this.toolDeleteItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolDeleteItem.Name = "toolDeleteItem";
            this.toolDeleteItem.Click += new System.EventHandler(this.toolDeleteItem_Click);
            // 
            // toolStripSeparator3
            // 
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // toolStripButton9
            // 
            resources.ApplyResources(this.toolStripButton9, "toolStripButton9");
            this.toolStripButton9.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton9.Name = "toolStripButton9";
            this.toolStripButton9.Click += new System.EventHandler(this.toolStripButton9_Click);
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            resources.ApplyResources(this.splitContainer1.Panel1, "splitContainer1.Panel1");
            // 
            // splitContainer1.Panel2
            // 
            resources.ApplyResources(this.splitContainer1.Panel2, "splitContainer1.Panel2");
            // 
            // saveFileDialogPar
            // 
            this.saveFileDialogPar.DefaultExt = "par";
            resources.ApplyResources(this.saveFileDialogPar, "saveFileDialogPar");
            // 
            // openFileDialogPar
            // 
            this.openFileDialogPar.DefaultExt = "par";
            resources.ApplyResources(this.openFileDialogPar, "openFileDialogPar");
            // 
            // treeOPC
            // 
            resources.ApplyResources(this.treeOPC, "treeOPC");
            this.treeOPC.Name = "treeOPC";
            this.treeOPC.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeOPC_BeforeCheck);
            this.treeOPC.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeOPC_BeforeExpand);
            this.treeOPC.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeOPC_AfterSelect);
            this.treeOPC.DoubleClick += new System.EventHandler(this.treeOPC_DoubleClick);
            // 
            // Config
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStripContainer1);
            this.Name = "Config";
            this.Shown += new System.EventHandler(this.Config_Shown);
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.splitParOPC.Panel1.ResumeLayout(false);
            this.splitParOPC.Panel1.PerformLayout();
            this.splitParOPC.Panel2.ResumeLayout(false);
            this.splitParOPC.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitParOPC)).EndInit();
            this.splitParOPC.ResumeLayout(false);
            this.splitPar.Panel1.ResumeLayout(false);
            this.splitPar.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitPar)).EndInit();
            this.splitPar.ResumeLayout(false);
            this.splitOPC.Panel1.ResumeLayout(false);
            this.splitOPC.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitOPC)).EndInit();
            this.splitOPC.ResumeLayout(false);
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.SplitContainer splitParOPC;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitPar;
        private System.Windows.Forms.TreeView treePar;
        private System.Windows.Forms.PropertyGrid propertyPar;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripButton toolStripButton3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButton5;
        private System.Windows.Forms.ToolStripButton toolStripButton4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton toolAddGroup;
        private System.Windows.Forms.ToolStripButton toolDeleteGroup;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ImageList imageList16;
        private System.Windows.Forms.SaveFileDialog saveFileDialogPar;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.SplitContainer splitOPC;
        private TreeViewDisDclick treeOPC;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.PropertyGrid propertyOPC;
        private System.Windows.Forms.ToolStripButton toolAddToPAR;
        private System.Windows.Forms.OpenFileDialog openFileDialogPar;
        private System.Windows.Forms.ToolStripButton toolStripButton7;
        private System.Windows.Forms.ToolStripButton toolStripButton9;
        private System.Windows.Forms.ToolStripButton toolDeleteItem;
        private System.Windows.Forms.ToolStripButton toolToggleCheckBoxes;
        private System.Windows.Forms.ToolStripButton toolAddAll;
    }
}
