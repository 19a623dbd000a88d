// Stand-in for the Czech National Bank's daily exchange rate list, which no machine here reaches.
// Start: mono CnbRateServer.exe <port> <folder>. On 127.0.0.1 it answers GET <path>?date=D.M.YYYY
// with the list for that date in the bank's text format: the date, the header line, then the
// currency lines (such as EMU|euro|1|EUR|25,345) of the file <folder>/YYYY-MM-DD.txt.
// A date with no file answers 404.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace CnbRateServer
{
    class Program
    {
        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Listening on port " + args[0]);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                DateTime dtDate;
                string sFile = "";
                if (DateTime.TryParseExact(context.Request.QueryString["date"], "d.M.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtDate))
                {
                    sFile = Path.Combine(args[1], dtDate.ToString("yyyy-MM-dd") + ".txt");
                }

                byte[] bBody = new byte[0];
                if (File.Exists(sFile))
                {
                    string sList = dtDate.ToString("dd.MM.yyyy") + "\nzemě|měna|množství|kód|kurz\n" + File.ReadAllText(sFile);
                    bBody = Encoding.UTF8.GetBytes(sList);
                    context.Response.ContentType = "text/plain; charset=UTF-8";
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.OutputStream.Write(bBody, 0, bBody.Length);
                context.Response.Close();
            }
        }
    }
}
