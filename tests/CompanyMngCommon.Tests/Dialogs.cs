using System.Linq;
using System.Windows.Forms;
using Xunit;

// The tests share one database, one printer and the X display: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CompanyMngCommon.Tests
{
    static class Dialogs
    {
        /// <summary>
        /// Clicks the button captioned sButton on the next modal dialog that this thread shows,
        /// as a user answering it would.
        /// </summary>
        public static void Click(string sButton)
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Button button = Application.OpenForms.Cast<Form>().Where(f => f.Modal)
                    .SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(b => b.Text == sButton);
                if (button == null) return;
                timer.Dispose();
                button.PerformClick();
            };
            timer.Start();
        }
    }
}
