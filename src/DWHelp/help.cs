/*
 * Static entry points that open the help window. Each passes application, language and function,
 * in that order, to the frmHelp constructor. The caller's function parts are joined with colons to
 * form the page path. All but the last overload show the window modally; the last shows it
 * modelessly and returns it.
 */
using System;
using System.Windows.Forms;
using GARDENOR;

namespace DWHelp
{
    public static class Help
    {
        public static void Test()
        {
            MessageBox.Show("Ok!!");
        }
        public static void ShowHelp()
        {
            GARDENOR.frmHelp tmp = new GARDENOR.frmHelp("", "", "");
            tmp.ShowDialog();
        }
        public static void ShowHelp(string sLanguage, string sApplication, string SelectedFunction)
        {
            // The constructor takes application before language, the reverse of this method's
            // parameter order.
            GARDENOR.frmHelp tmp = new GARDENOR.frmHelp(sApplication, sLanguage, SelectedFunction);
            tmp.ShowDialog();
        }
        public static void ShowHelpRaw(string sRaw)
        {
            // For "sv:app:a:b", language is "sv", application is "app" and the function is "a:b".
            // The input needs at least one colon because args[1] is read.
            string[] args = sRaw.Split(':');
            string sFunc = "";
            if (args.Length > 2)
            {
                for (int i = 2; i < args.Length; i++)
                {
                    if (sFunc != "")
                    {
                        sFunc += ":";
                    }
                    sFunc += args[i];
                }
            }
            frmHelp tmp = new frmHelp(args[1], args[0], sFunc);
            tmp.ShowDialog();
        }
        public static void ShowHelp(string sLanguage, string sApplication, string SelectedFunction, string SelectedFunction2, string SelectedFunction3)
        {
            string sStart = SelectedFunction;
            if (!string.IsNullOrEmpty(SelectedFunction2)) sStart = sStart + ":" + SelectedFunction2;
            if (!string.IsNullOrEmpty(SelectedFunction3)) sStart = sStart + ":" + SelectedFunction3;

            GARDENOR.frmHelp tmp = new GARDENOR.frmHelp(sApplication, sLanguage, sStart);
            tmp.ShowDialog();
        }
        public static frmHelp ShowHelp(string sLanguage, string sApplication, string SelectedFunction, bool com)
        {
            // When com is true, the form uses the second documentation base and the "wiki:" page
            // prefix. The caller owns the returned form.
            GARDENOR.frmHelp tmp = new GARDENOR.frmHelp(sApplication, sLanguage, SelectedFunction, com);
            tmp.Show();
            return tmp;
        }
    }

}
