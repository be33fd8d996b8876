using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MoonDB;
using Xunit;

/// <summary>
/// The Windows Forms program of 003_part, on the X display that .ci/services starts.
/// </summary>
public class FormsTests
{
    private static T Field<T>(Form form, string name)
    {
        return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    private static void Open(Form form)
    {
        form.Show();
        Application.DoEvents();
        Assert.True(form.Visible);
    }

    [Fact]
    public void TheProgramStartsAndWaitsInItsConnectionDialog()
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "003_part.exe");
        using (Process program = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false }))
        {
            try
            {
                Assert.False(program.WaitForExit(5000));
            }
            finally
            {
                if (!program.HasExited)
                {
                    program.Kill();
                }
            }
        }
    }

    [Fact]
    public void TheMainWindowOpens()
    {
        using (ContainerForm form = new ContainerForm())
        {
            Open(form);
            Assert.IsAssignableFrom<SkinnedBaseForm>(form);
        }
    }

    [Fact]
    public void LinkDialogsShowTheirTextBesideTheirParent()
    {
        using (Form parent = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(20, 80) })
        {
            parent.Show();
            using (LinkAddForm add = new LinkAddForm("http://example/a", new LinkHistory(), parent))
            {
                Open(add);
                Assert.Equal(new Point(320, 80), add.Location);
                Assert.Equal("http://example/a", Field<TextBox>(add, "txtUrlContent").Text);
                Assert.Contains(Field<Button>(add, "btnConfirm"), add.Controls.Cast<Control>());
            }
            using (LinkEditForm edit = new LinkEditForm("old link", new LinkHistory(), parent))
            {
                Open(edit);
                Assert.Equal(new Point(320, 80), edit.Location);
                Assert.Equal("old link", Field<TextBox>(edit, "txtErrorInfo").Text);
                Assert.Same(Field<GroupBox>(edit, "groupBox1"), Field<TextBox>(edit, "txtErrorInfo").Parent);
                Assert.Contains(Field<Button>(edit, "btnCancel"), edit.Controls.Cast<Control>());
            }
        }
    }

    [Fact]
    public void MessageInputFormShowsItsMessage()
    {
        using (MessageInputForm form = new MessageInputForm("connection failed"))
        {
            Open(form);
            Assert.Equal("connection failed", Field<TextBox>(form, "txtErrorInfo").Text);
            Assert.False(form.MaximizeBox);
        }
    }

    [Fact]
    public void LinkGridFormIsOneWindowWithItsGrid()
    {
        LinkGridForm grid = LinkGridForm.Instance;
        Assert.Same(grid, LinkGridForm.Instance);
        Open(grid);
        Assert.True(grid.TopMost);
        Assert.Same(Field<GroupBox>(grid, "groupBox1"), Field<DataGridView>(grid, "dgvLinks").Parent);
        grid.Hide();
    }

    [Fact]
    public void TheConnectionDialogFindsTheLocalServerAndItsDatabases()
    {
        using (ServerConnectionForm form = new ServerConnectionForm(new ConnectionStore()))
        {
            Open(form);
            Assert.Equal(5, form.Controls.Count);
            Button find = Field<Button>(form, "btnFindServer");
            find.PerformClick();
            Assert.Contains(Environment.MachineName, Field<ComboBox>(form, "cmbServerUser").Items.Cast<object>());
            Assert.Contains("master", Field<ComboBox>(form, "cmbServicer").Items.Cast<object>());
            Assert.False(find.Enabled);
        }
    }
}
