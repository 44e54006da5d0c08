/*
 * Keeps small text files, such as recently viewed stations and received notifications, in the
 * app's personal folder for offline use, and is registered as iFileMethods for the
 * DependencyService. AppendFile and WriteFile return 1 on success and 0 on any exception. ReadFile
 * returns the literal text "Error" when the file is absent. DeleteRow filters lines by a station
 * id and rewrites the file through WriteFile.
 */
using System;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(Mitemex.Droid.FileMethods))]

namespace Mitemex.Droid
{
    public class FileMethods : iFileMethods
    {

        //Servono per il salvataggio delle ultime n.stazioni visualizzare anche offline
        //retvalue 1 if success ; 0 if fail
        public int AppendFile(string s, string Filename)
        {
            int retvalue = 0;
            try
            {
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string filePath = Path.Combine(folderPath, Filename);

                System.IO.File.AppendAllText(filePath, s);
                retvalue = 1;
            }
            catch (Exception)
            {
                retvalue = 0;
            }
            return retvalue;
        }

        /// <summary>
        /// Returns 0 after rewriting, whatever WriteFile reports, and -1 if the file does not
        /// exist. Read errors are not caught here and reach the caller.
        /// </summary>
        public int DeleteRow(string idStation, string Filename)
        {
            int retvalue = 0;
            Boolean read = true;
            string res = "";
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string filePath = Path.Combine(folderPath, Filename);
            if (File.Exists(filePath))
            {
                string contents = File.ReadAllText(filePath);
                // Splitting on "\n" with empty entries removed drops blank lines. A line ending in
                // "\r\n" keeps its "\r", which is written back unchanged.
                string[] lines = contents.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string line in lines)
                {
                    //0==InternalID é vecchio , 1== Data , 2==DeviceID , 3==Descrizione
                    string[] column = line.Split(new string[] { ";§;" }, StringSplitOptions.None);

                    foreach (String col in column)
                    {
                        // A line is dropped when any of its fields equals idStation exactly, not
                        // only the DeviceID field. For example, "5;§;date;§;ABC;§;desc" with
                        // idStation "ABC" is removed. The break stops at the match, so read ends
                        // false only when some field matched.
                        if (col == idStation) { read = false; break; }
                        else read=true;
                    }
                    if (read)
                        res += line + "\n";

                }
                // If every line was removed, res is empty and the file is overwritten with
                // nothing.
                WriteFile(res, Filename);
                retvalue = 0;
            }
            else
            {
                retvalue = -1; //Can't find the file
            }
            return retvalue;

        }

        public int WriteFile(string s, string Filename)
        {
            int retvalue = 0;
            try
            {
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string filePath = Path.Combine(folderPath, Filename);

                System.IO.File.WriteAllText(filePath, s);
                retvalue = 1;
            }
            catch (Exception)
            {
                retvalue = 0;
            }
            return retvalue;
        }
        /// <summary>
        /// Missing files and files containing exactly "Error" look the same to the caller.
        /// </summary>
        public string ReadFile(string Filename)
        {
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string filePath = Path.Combine(folderPath, Filename);
            if (File.Exists(filePath))
            {
                string contents = System.IO.File.ReadAllText(filePath);
                return contents;
            }
            else return "Error";
        }
    }
}
