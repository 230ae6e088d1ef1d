using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace dravevo
{
    /// <summary>
    /// Stores MainData as JSON on disk.
    /// </summary>
    public class SaveLoadMainData
    {
        /// <summary>
        /// Missing folders are created. Errors are shown to the user in a message box and not
        /// rethrown.
        /// </summary>
        public void Save(string dstFilepath, MainData mainDataObject)
        {
            try
            {


                var json = JsonConvert.SerializeObject(mainDataObject);
                if (!string.IsNullOrWhiteSpace(json))
                {
                    string folder = Path.GetDirectoryName(dstFilepath);
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    File.WriteAllText(dstFilepath, json);
                }

            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// If the old encrypted file exists beside the target, it is converted and saved as JSON,
        /// and deleted once that is saved. Otherwise the file is read with ".cfg" replaced by ".json". A missing JSON file
        /// throws.
        /// </summary>
        public MainData Load(string filepath)
        {

            // if there is an old file read, create a new one and delete old
            string fileOld = Path.Combine(Path.GetDirectoryName(filepath), Globals.dmsConfigFileNameOld);
            if (File.Exists(fileOld))
            {
                string data = File.ReadAllText(fileOld);

                MainData mdata = ParseData(data);

                // The old file is deleted only after the parsed settings were saved as JSON.
                string jsonFilepath = filepath.Replace(".cfg", ".json");
                if (mdata != null)
                {
                    Save(jsonFilepath, mdata);
                    if (File.Exists(jsonFilepath))
                        File.Delete(fileOld);
                }

                return mdata;
            }
            else
            {
                filepath = filepath.Replace(".cfg", ".json");
                string data = File.ReadAllText(filepath);


                return JsonConvert.DeserializeObject<MainData>(data);
            }
        }
        /// <summary>
        /// Reads the old encrypted configuration format
        /// </summary>
        /// <param name="encryptedMess"></param>
        /// <returns></returns>
        private MainData ParseData(string encryptedMess)
        {
            // old format loaded
            try
            {


                MainData mdata = new MainData();
                Cryptor cryptor = new Cryptor();

                string message = cryptor.Decrypt(encryptedMess);
                char[] delimiters = ";".ToArray<char>();
                string[] lines = message.Split(delimiters);

                mdata.language = lines[2];

                mdata.SQLMaxDatabaseSize = Convert.ToInt32(lines[18]);
                // A size of zero or less falls back to 10.
                if (mdata.SQLMaxDatabaseSize <= 0)
                    mdata.SQLMaxDatabaseSize = 10;

                mdata.SQLBackupFolder = lines[19];

                return mdata;

            }
            catch
            {
                return null;
            }

        }
    }
}
