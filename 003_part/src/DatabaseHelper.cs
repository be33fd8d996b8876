using MoonDB;
using System.Windows.Forms;

/// <summary>
/// Sealed, so no other helper class can derive from it.
/// </summary>
public sealed class DatabaseHelper
{
    public DatabaseHelper()
    {
    }
}
