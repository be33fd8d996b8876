/*
 * Lets the user pick a server and a database, check that a connection opens, and hand a working
 * connection string to the ConnectionStore passed to the constructor. A search fills the server
 * combo once. When the first entry contains a fixed text, the search also fills the database combo
 * from the appSettings server and checks radioSQLStan. Test and connect both build the string from
 * the two combo selections, so both must be chosen first. Connect saves the string with the
 * database name and closes with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;

using SkinFramework;

/*
--这个类负责连接服务器
--查找本机的SQL服务器
 */

/// <summary>
/// 服务器管理类
/// </summary>
public sealed class ServerConnectionForm : Form
{
    #region 成员变量
    /// <summary>保存连接的位置</summary>
    private ConnectionStore connectionStore;

    /// <summary>防止重复查找服务器</summary>
    private bool serversFound = false;

    /// <summary>
    /// 必需的设计器变量。
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Button btnFindDatabase;
    private System.Windows.Forms.Button btnFindServer;
    private System.Windows.Forms.ComboBox cmbServer;
    private SkinFramework.SkinningManager skinningManager1;
    private System.Windows.Forms.Button btnTest;
    private System.Windows.Forms.Button btnCancel;
    private System.Windows.Forms.Button btnLoginConnect;
    private System.Windows.Forms.Label lblName;
    private System.Windows.Forms.Label lblPwd;
    private System.Windows.Forms.TextBox txtLogName;
    private System.Windows.Forms.TextBox txtLogPwd;
    private System.Windows.Forms.GroupBox grpLogin;
    private System.Windows.Forms.Label lblServer;
    private System.Windows.Forms.Label lblDatabase;
    private System.Windows.Forms.Label lblAuth;
    private System.Windows.Forms.RadioButton radioSQLStan;
    private System.Windows.Forms.RadioButton radioSQLAuto;
    /// <summary>
    /// Items are added here only on the local-server path of the search. With no items SelectedItem
    /// is null, so Test and Connect return at their guards.
    /// </summary>
    private System.Windows.Forms.ComboBox cmbDatabase;
    private System.Windows.Forms.GroupBox grpServer;
    #endregion

    #region 构造函数
    /// <summary>
    /// The store is used only by btnLoginConnect_Click, after a connection has opened.
    /// </summary>
    public ServerConnectionForm(ConnectionStore store)
    {
        this.InitializeComponent();
        this.connectionStore = store;
    }
    #endregion

    #region 服务器管理窗体的事件区域

    /// <summary>
    /// 查找服务器并初始化列表
    /// </summary>
    private void btnFindServer_Click(object sender, EventArgs e)
    {
        // serversFound is set after the first search, so further clicks do nothing and the server
        // list gets no duplicate entries.
        if (!this.serversFound)
        {
            ServerFinder finder = new ServerFinder();
            string[] serverNames = finder.FindServers();
            // The local server is probed once before the loop, not once per name.
            bool localServerOnline = DatabaseHelper.IsLocalServerOnline();
            foreach (string serverName in serverNames)
            {
                // A name equal to the fixed value is replaced by another fixed entry only when the
                // probe succeeded; otherwise it is listed as returned.
                if (serverName == r.ij(932634935) && localServerOnline)
                {
                    this.cmbServer.Items.Add(r.ij(932634937));
                }
                else
                {
                    this.cmbServer.Items.Add(serverName);
                }

            }
            // Index 0 is selected right away. When the search returned no servers, the search
            // button stays enabled for another try.
            if (this.cmbServer.Items.Count == 0)
            {
                return;
            }
            this.cmbServer.SelectedIndex = 0;
            this.serversFound = true;
            this.btnFindServer.Enabled = false;

            // Only the entry just selected at index 0 decides whether databases are loaded.
            if (this.cmbServer.SelectedItem.ToString().Contains(r.ij(932634974)))
            {
                this.radioSQLStan.Checked = true;
                // This probes the server again and yields an empty list when it does not answer,
                // which leads to the else branch.
                List<string> databaseNames = DatabaseHelper.GetDatabaseNames();
                if (databaseNames.Count > 0)
                {
                    foreach (string databaseName in databaseNames)
                    {
                        this.cmbDatabase.Items.Add(databaseName);
                    }
                    this.cmbDatabase.SelectedIndex = 0;
                    // The login name and password boxes play no part in the connection string
                    // built by Test and Connect, so they are disabled here.
                    this.txtLogName.Enabled = false;
                    this.txtLogPwd.Enabled = false;
                }
                else
                {
                    // With the database combo disabled and empty, and the search button already
                    // disabled, nothing else in this form fills it.
                    this.cmbDatabase.Enabled = false;
                    MessageBox.Show(r.ij(932634946), r.ij(932634698), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

            }
        }
    }

    /// <summary>
    /// 关闭服务器管理对话窗体
    /// </summary>
    private void btnCancel_Click(object sender, EventArgs e)
    {
        // DialogResult is left unset, so a ShowDialog caller receives Cancel.
        this.Close();
    }

    /// <summary>
    /// 测试服务器连接
    /// </summary>
    private void btnTest_Click(object sender, EventArgs e)
    {
        // The string joins the selected server and database between fixed parts, so nothing is
        // tried until each combo has a selection.
        if (this.cmbServer.SelectedItem == null || this.cmbDatabase.SelectedItem == null)
        {
            return;
        }
        // The server and database texts are inserted verbatim between three fixed pieces.
        // btnLoginConnect_Click builds the same expression, so the two must change together.
        string connstr = r.ij(932636317) + this.cmbServer.SelectedItem.ToString() + r.ij(932636298) + this.cmbDatabase.SelectedItem.ToString() + r.ij(932636377);

        //尝试使用这个连接
        SqlConnection serverConnection = new SqlConnection(connstr);
        // The SqlConnection constructor sits outside this try, so a malformed string throws before
        // the catch applies. Open blocks the UI thread until the server answers or the timeout in
        // the string runs out.
        try
        {
            serverConnection.Open();
            MessageBox.Show(r.ij(932636353), r.ij(932634698), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        catch (Exception ex)
        {
            MessageBox.Show(r.ij(932636400) + ex.Message, r.ij(932634698), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
        // Close runs after either branch, and it does nothing on a connection that never opened.
        serverConnection.Close();
    }

    /// <summary>
    /// 连接服务器并保存连接
    /// </summary>
    private void btnLoginConnect_Click(object sender, EventArgs e)
    {
        if (this.cmbServer.SelectedItem == null || this.cmbDatabase.SelectedItem == null)
        {
            return;
        }
        string connstr = r.ij(932636317) + this.cmbServer.SelectedItem.ToString() + r.ij(932636298) + this.cmbDatabase.SelectedItem.ToString() + r.ij(932636377);

        //尝试使用这个连接
        SqlConnection serverConnection = new SqlConnection(connstr);
        try
        {
            // The connection is opened only to prove that the string works. It is closed again,
            // and only the string is handed to the store.
            serverConnection.Open();
            serverConnection.Close();
            // Save runs inside the try, so an exception it throws is shown through the same
            // failure message as a connection error.
            this.connectionStore.Save(connstr, this.cmbDatabase.SelectedItem.ToString());
            // Setting DialogResult before Close lets a ShowDialog caller see OK; the failure path
            // leaves it unset.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        catch (Exception ex)
        {
            DialogResult answer = MessageBox.Show(r.ij(932636397) + ex.Message, r.ij(932634698), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
            if (answer == DialogResult.Yes)
            {
                // A Yes answer brings a second message with the same exception text, and that
                // message's answer is not read.
                MessageBox.Show(r.ij(932636212) + ex.Message, r.ij(932634698), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
            }
        }
    }
    #endregion

    #region 设计器区域
    /// <summary>
    /// 清理所有正在使用的资源。
    /// </summary>
    /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Click handlers are wired for btnFindServer, btnLoginConnect, btnCancel and btnTest.
    /// radioSQLAuto starts checked until the search's local-server path switches to radioSQLStan.
    /// Pixel positions scale with the font through AutoScaleMode.Font.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerConnectionForm));
        this.grpServer = new System.Windows.Forms.GroupBox();
        this.btnFindDatabase = new System.Windows.Forms.Button();
        this.btnFindServer = new System.Windows.Forms.Button();
        this.cmbServer = new System.Windows.Forms.ComboBox();
        this.radioSQLAuto = new System.Windows.Forms.RadioButton();
        this.radioSQLStan = new System.Windows.Forms.RadioButton();
        this.lblAuth = new System.Windows.Forms.Label();
        this.cmbDatabase = new System.Windows.Forms.ComboBox();
        this.lblDatabase = new System.Windows.Forms.Label();
        this.lblServer = new System.Windows.Forms.Label();
        this.grpLogin = new System.Windows.Forms.GroupBox();
        this.txtLogPwd = new System.Windows.Forms.TextBox();
        this.txtLogName = new System.Windows.Forms.TextBox();
        this.lblPwd = new System.Windows.Forms.Label();
        this.lblName = new System.Windows.Forms.Label();
        this.btnLoginConnect = new System.Windows.Forms.Button();
        this.btnCancel = new System.Windows.Forms.Button();
        this.btnTest = new System.Windows.Forms.Button();
        this.skinningManager1 = new SkinFramework.SkinningManager();
        this.grpServer.SuspendLayout();
        this.grpLogin.SuspendLayout();
        this.SuspendLayout();
        // 
        // grpServer
        // 
        this.grpServer.BackgroundImage = ((System.Drawing.Image)(resources.GetObject(r.ij(932636193))));
        this.grpServer.Controls.Add(this.btnFindDatabase);
        this.grpServer.Controls.Add(this.btnFindServer);
        this.grpServer.Controls.Add(this.cmbServer);
        this.grpServer.Controls.Add(this.radioSQLAuto);
        this.grpServer.Controls.Add(this.radioSQLStan);
        this.grpServer.Controls.Add(this.lblAuth);
        this.grpServer.Controls.Add(this.cmbDatabase);
        this.grpServer.Controls.Add(this.lblDatabase);
        this.grpServer.Controls.Add(this.lblServer);
        this.grpServer.Location = new System.Drawing.Point(13, 13);
        this.grpServer.Name = r.ij(932634768);
        this.grpServer.Size = new System.Drawing.Size(267, 104);
        this.grpServer.TabIndex = 0;
        this.grpServer.TabStop = false;
        this.grpServer.Text = r.ij(932636225);
        // 
        // btnFindDatabase
        // 
        this.btnFindDatabase.Location = new System.Drawing.Point(231, 67);
        this.btnFindDatabase.Name = r.ij(932636274);
        this.btnFindDatabase.Size = new System.Drawing.Size(32, 23);
        this.btnFindDatabase.TabIndex = 13;
        this.btnFindDatabase.Text = r.ij(932636265);
        this.btnFindDatabase.UseVisualStyleBackColor = true;
        // 
        // btnFindServer
        // 
        this.btnFindServer.Location = new System.Drawing.Point(231, 17);
        this.btnFindServer.Name = r.ij(932636560);
        this.btnFindServer.Size = new System.Drawing.Size(32, 23);
        this.btnFindServer.TabIndex = 12;
        this.btnFindServer.Text = r.ij(932636265);
        this.btnFindServer.UseVisualStyleBackColor = true;
        this.btnFindServer.Click += new System.EventHandler(this.btnFindServer_Click);
        // 
        // cmbServer
        // 
        this.cmbServer.FormattingEnabled = true;
        this.cmbServer.Location = new System.Drawing.Point(97, 18);
        this.cmbServer.Name = r.ij(932636544);
        this.cmbServer.Size = new System.Drawing.Size(132, 20);
        this.cmbServer.TabIndex = 11;
        // 
        // radioSQLAuto
        // 
        this.radioSQLAuto.Checked = true;
        this.radioSQLAuto.Location = new System.Drawing.Point(97, 45);
        this.radioSQLAuto.Name = r.ij(932636604);
        this.radioSQLAuto.Size = new System.Drawing.Size(77, 18);
        this.radioSQLAuto.TabIndex = 10;
        this.radioSQLAuto.TabStop = true;
        this.radioSQLAuto.Text = r.ij(932636584);
        this.radioSQLAuto.UseVisualStyleBackColor = true;
        // 
        // radioSQLStan
        // 
        this.radioSQLStan.Location = new System.Drawing.Point(180, 45);
        this.radioSQLStan.Name = r.ij(932636632);
        this.radioSQLStan.Size = new System.Drawing.Size(71, 20);
        this.radioSQLStan.TabIndex = 9;
        this.radioSQLStan.Text = r.ij(932636662);
        this.radioSQLStan.UseVisualStyleBackColor = true;
        // 
        // lblAuth
        // 
        this.lblAuth.Location = new System.Drawing.Point(24, 44);
        this.lblAuth.Name = r.ij(932636664);
        this.lblAuth.Size = new System.Drawing.Size(67, 23);
        this.lblAuth.TabIndex = 8;
        this.lblAuth.Text = r.ij(932636651);
        // 
        // cmbDatabase
        // 
        this.cmbDatabase.FormattingEnabled = true;
        this.cmbDatabase.Location = new System.Drawing.Point(97, 68);
        this.cmbDatabase.Name = r.ij(932636442);
        this.cmbDatabase.Size = new System.Drawing.Size(132, 20);
        this.cmbDatabase.TabIndex = 7;
        // 
        // lblDatabase
        // 
        this.lblDatabase.Location = new System.Drawing.Point(24, 68);
        this.lblDatabase.Name = r.ij(932636468);
        this.lblDatabase.Size = new System.Drawing.Size(57, 23);
        this.lblDatabase.TabIndex = 1;
        this.lblDatabase.Text = r.ij(932636455);
        // 
        // lblServer
        // 
        this.lblServer.Location = new System.Drawing.Point(24, 21);
        this.lblServer.Name = r.ij(932636456);
        this.lblServer.Size = new System.Drawing.Size(57, 23);
        this.lblServer.TabIndex = 0;
        this.lblServer.Text = r.ij(932636507);
        // 
        // grpLogin
        // 
        this.grpLogin.BackgroundImage = ((System.Drawing.Image)(resources.GetObject(r.ij(932636492))));
        this.grpLogin.Controls.Add(this.txtLogPwd);
        this.grpLogin.Controls.Add(this.txtLogName);
        this.grpLogin.Controls.Add(this.lblPwd);
        this.grpLogin.Controls.Add(this.lblName);
        this.grpLogin.Location = new System.Drawing.Point(13, 124);
        this.grpLogin.Name = r.ij(932636524);
        this.grpLogin.Size = new System.Drawing.Size(267, 90);
        this.grpLogin.TabIndex = 1;
        this.grpLogin.TabStop = false;
        this.grpLogin.Text = r.ij(932635804);
        // 
        // txtLogPwd
        // 
        this.txtLogPwd.Location = new System.Drawing.Point(97, 51);
        this.txtLogPwd.Name = r.ij(932635789);
        this.txtLogPwd.Size = new System.Drawing.Size(144, 21);
        this.txtLogPwd.TabIndex = 4;
        // 
        // txtLogName
        // 
        this.txtLogName.Location = new System.Drawing.Point(97, 20);
        this.txtLogName.Name = r.ij(932635836);
        this.txtLogName.Size = new System.Drawing.Size(144, 21);
        this.txtLogName.TabIndex = 3;
        // 
        // lblPwd
        // 
        this.lblPwd.Location = new System.Drawing.Point(24, 55);
        this.lblPwd.Name = r.ij(932635819);
        this.lblPwd.Size = new System.Drawing.Size(57, 23);
        this.lblPwd.TabIndex = 2;
        this.lblPwd.Text = r.ij(932635870);
        // 
        // lblName
        // 
        this.lblName.Location = new System.Drawing.Point(24, 23);
        this.lblName.Name = r.ij(932635841);
        this.lblName.Size = new System.Drawing.Size(57, 23);
        this.lblName.TabIndex = 1;
        this.lblName.Text = r.ij(932635892);
        // 
        // btnLoginConnect
        // 
        this.btnLoginConnect.Location = new System.Drawing.Point(205, 231);
        this.btnLoginConnect.Name = r.ij(932635877);
        this.btnLoginConnect.Size = new System.Drawing.Size(75, 23);
        this.btnLoginConnect.TabIndex = 2;
        this.btnLoginConnect.Text = r.ij(932635671);
        this.btnLoginConnect.UseVisualStyleBackColor = true;
        this.btnLoginConnect.Click += new System.EventHandler(this.btnLoginConnect_Click);
        // 
        // btnCancel
        // 
        this.btnCancel.Location = new System.Drawing.Point(124, 231);
        this.btnCancel.Name = r.ij(932635676);
        this.btnCancel.Size = new System.Drawing.Size(75, 23);
        this.btnCancel.TabIndex = 3;
        this.btnCancel.Text = r.ij(932635660);
        this.btnCancel.UseVisualStyleBackColor = true;
        this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
        // 
        // btnTest
        // 
        this.btnTest.Location = new System.Drawing.Point(29, 231);
        this.btnTest.Name = r.ij(932635697);
        this.btnTest.Size = new System.Drawing.Size(75, 23);
        this.btnTest.TabIndex = 4;
        this.btnTest.Text = r.ij(932635683);
        this.btnTest.UseVisualStyleBackColor = true;
        this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
        // 
        // skinningManager1
        // 
        this.skinningManager1.DefaultSkin = SkinFramework.DefaultSkin.VIVIDBLUE;
        this.skinningManager1.ParentForm = this;
        // 
        // ServerConnectionForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject(r.ij(932635688))));
        this.ClientSize = new System.Drawing.Size(292, 266);
        this.Controls.Add(this.btnTest);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnLoginConnect);
        this.Controls.Add(this.grpLogin);
        this.Controls.Add(this.grpServer);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.Name = r.ij(932635724);
        this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
        this.Text = r.ij(932635755);
        this.grpServer.ResumeLayout(false);
        this.grpLogin.ResumeLayout(false);
        this.grpLogin.PerformLayout();
        this.ResumeLayout(false);
    }
    #endregion
}
