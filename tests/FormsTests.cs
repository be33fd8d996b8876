/*
 * Drives the MoonDB windows. One test starts the built program under mono. The others create forms
 * directly, show them and pump their messages through Open, then read their private controls
 * through Field. The dialogs are checked for their placement beside a parent, for the text passed
 * to their constructors and for the effect of clicking the connection buttons.
 */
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
/// The Windows Forms program MoonDB, on the X display that .ci/services starts.
/// </summary>
public class FormsTests
{
    /// <summary>
    /// A wrong name makes GetField return null and the call fail; a wrong type fails the cast.
    /// </summary>
    private static T Field<T>(Form form, string name)
    {
        return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    private static void Open(Form form)
    {
        form.Show();
        // Processes pending window messages so the form finishes loading and laying out before the
        // test reads it.
        Application.DoEvents();
    }

    [Fact]
    public void TheProgramStartsAndWaitsInItsConnectionDialog()
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MoonDB.exe");
        using (Process program = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false }))
        {
            try
            {
                // Still running after five seconds counts as waiting in the dialog; an earlier
                // exit fails the test.
                Assert.False(program.WaitForExit(5000));
            }
            finally
            {
                // Kill throws on a process that has already exited, so it is called only while the
                // program is still up.
                if (!program.HasExited)
                {
                    program.Kill();
                }
            }
        }
    }

    [Fact]
    public void TheMainWindowAndTheLinkGridOpen()
    {
        using (ContainerForm form = new ContainerForm())
        {
            Open(form);
        }
        Open(LinkGridForm.Instance);
        LinkGridForm.Instance.Hide();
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
                // The parent sits at (20, 80), and each dialog is expected 300 pixels to its right
                // at the same top.
                Assert.Equal(new Point(320, 80), add.Location);
                Assert.Equal("http://example/a", Field<TextBox>(add, "txtUrlContent").Text);
            }
            using (LinkEditForm edit = new LinkEditForm("old link", new LinkHistory(), parent))
            {
                Open(edit);
                Assert.Equal(new Point(320, 80), edit.Location);
                Assert.Equal("old link", Field<TextBox>(edit, "txtErrorInfo").Text);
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
        }
    }

    [Fact]
    public void TheConnectionDialogFindsTheLocalServerAndItsDatabases()
    {
        using (ServerConnectionForm form = new ServerConnectionForm(new ConnectionStore()))
        {
            Open(form);
            Button find = Field<Button>(form, "btnFindServer");
            find.PerformClick();
            // Needs a SQL Server reachable on this machine whose databases include master.
            // Afterwards the Find button stays disabled.
            Assert.Contains(Environment.MachineName, Field<ComboBox>(form, "cmbServer").Items.Cast<object>());
            Assert.Contains("master", Field<ComboBox>(form, "cmbDatabase").Items.Cast<object>());
            Assert.False(find.Enabled);
        }
    }

    [Fact]
    public void TheConnectionButtonsWaitForAServerAndADatabase()
    {
        using (ServerConnectionForm form = new ServerConnectionForm(new ConnectionStore()))
        {
            Open(form);
            Field<Button>(form, "btnTest").PerformClick();
            Field<Button>(form, "btnLoginConnect").PerformClick();
            // With no server or database chosen, neither button may close the dialog, so its
            // result stays None.
            Assert.Equal(DialogResult.None, form.DialogResult);
        }
    }
}
