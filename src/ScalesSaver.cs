/*
 * Persists three objects (window layout, hotkeys and the scale table), each to its own file under
 * the user's local application data folder, using BinaryFormatter. The three path helpers share
 * one folder, chosen by GlobalSettings.isProgName100, and create it on demand, so even an
 * existence check or a delete can create the directory. Each Store method truncates and rewrites
 * its file and reports success as a bool. Each Restore method returns 0 when the file is absent,
 * -1 when opening or deserialising fails, and 1 on success, and leaves its out value null unless
 * it returns 1.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace ScalesView
{
    /// <summary>
    /// Window state kept between runs. BinaryFormatter writes every field, so adding, renaming or
    /// retyping a field changes the stored form, and older files that no longer match make
    /// RestoreForm return -1.
    /// </summary>
    [Serializable()]
    public class FormSizes
    {
        public int Status;
        public Size LastSize;
        public FormWindowState LastWinState;
        public Point LastLocation;
        public string Version;
        /// <summary>
        /// The initializer applies only to newly constructed objects; a restored object carries
        /// whatever value was stored in the file.
        /// </summary>
        public int SearchPort = 5001;
    }

    /// <summary>
    /// Hotkeys, stored as they are with BinaryFormatter.
    /// </summary>
    [Serializable()]
    public class KeyConfig
    {
    }

    /// <summary>
    /// The scale table, stored as it is with BinaryFormatter.
    /// </summary>
    [Serializable()]
    public class ScalesList
    {
    }

    public class ScalesSaver
    {
        // путь к файлу
        private static string GetFileKey()
        {
            // The flag selects which of two folder settings is used, so switching it switches all
            // three files at once.
            string DirectoryInit = GlobalSettings.isProgName100 ?
                Properties.Settings.Default.DirectoryInit100 : Properties.Settings.Default.DirectoryInitBK;
            // The folder setting is appended by plain string concatenation rather than
            // Path.Combine, so any leading separator must be part of the setting itself.
            string sPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + DirectoryInit;
            if (!Directory.Exists(sPath)) { Directory.CreateDirectory(sPath);}
            return System.IO.Path.Combine(sPath, Properties.Settings.Default.FileKey);
        }

        private static string GetFileForm()
        {
            string DirectoryInit = GlobalSettings.isProgName100 ?
                Properties.Settings.Default.DirectoryInit100 : Properties.Settings.Default.DirectoryInitBK;
            string sPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + DirectoryInit;
            if (!Directory.Exists(sPath)) { Directory.CreateDirectory(sPath); }
            return System.IO.Path.Combine(sPath, Properties.Settings.Default.FileForm);
        }

        private static string GetFileScale()
        {
            string DirectoryInit = GlobalSettings.isProgName100 ?
                Properties.Settings.Default.DirectoryInit100 : Properties.Settings.Default.DirectoryInitBK;
            string sPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + DirectoryInit;
            if (!Directory.Exists(sPath)) { Directory.CreateDirectory(sPath); }
            return System.IO.Path.Combine(sPath, Properties.Settings.Default.FileScales);
        }

        // ============================================================
        // сохранить настройки диапазона клавиатуры в файл
        // работает путем сериализации
        public static bool StoreKeys(KeyConfig _key)
        {
            // открытие файла на запись
            FileStream os;
            try
            {
                // FileMode.Create truncates an existing file, so if serialisation then fails the
                // previous contents are already gone and the next RestoreKeys returns -1.
                os = new FileStream(ScalesSaver.GetFileKey(), FileMode.Create);
            }
            catch
            {
                return false;
            }

            // запись в файл состава файла
            IFormatter ser;
            try
            {
                ser = new BinaryFormatter();
                // The stream is closed on both the success and the failure path; without the close
                // in the catch, the file would stay open until the stream is finalised.
                ser.Serialize(os, _key);
                os.Close();
            }
            catch
            {
                os.Close();
                return false;
            }
            return true;
        }

        // восстановить состав ключей
        public static int RestoreKeys(out KeyConfig _key)
        {
            _key = null;
            if (!File.Exists(GetFileKey()))
                return 0;

            FileStream os;
            try
            {
                os = new FileStream(ScalesSaver.GetFileKey(), FileMode.Open);
            }
            catch
            {
                return -1;
            }

            IFormatter ser;
            try
            {
                ser = new BinaryFormatter();
                // If the stream holds a different type, the cast throws and is caught, so _key
                // stays null and -1 is returned.
                _key = (KeyConfig)ser.Deserialize(os);
                os.Close();
            }
            catch
            {
                os.Close();
                return -1;
            }
            return 1;
        }

        // ============================================================
        // сохранить состав формы в файл
        // работает путем сериализации
        public static bool StoreForm(FormSizes _form)
        {
            // открытие файла на запись
            FileStream os;
            // The path is resolved outside the try, so an error while creating the folder
            // propagates to the caller instead of returning false.
            string FileName = GetFileForm();
            try
            {
                os = new FileStream(FileName, FileMode.Create);
            }
            catch
            {
                return false;
            }

            // запись в файл состава файла
            IFormatter ser;
            try
            {
                ser = new BinaryFormatter();
                ser.Serialize(os, _form);
                os.Close();
            }
            catch
            {
                os.Close();
                return false;
            }
            return true;
        }

        public static void DeleteFileForm()
        {
            if (!File.Exists(GetFileForm())) return;
            try
            {
                // Deletion errors are swallowed, so callers get no sign of whether the file is
                // actually gone.
                File.Delete(GetFileForm());
            }
            catch { }
        }

        public static void DeleteFileKey()
        {
            if (!File.Exists(GetFileKey())) return;
            try
            {
                File.Delete(GetFileKey());
            }
            catch { }
        }


        // восстановить форму панели
        public static int RestoreForm(out FormSizes _form)
        {
            _form = null;

            FileStream os;
            try
            {
                // Unlike RestoreKeys and RestoreScales, the existence check sits inside the try,
                // so a failure while building the path yields -1 rather than an exception.
                if (!File.Exists(GetFileForm()))
                    return 0;
                os = new FileStream(GetFileForm(), FileMode.Open);
            }
            catch
            {
                return -1;
            }

            IFormatter ser;
            try
            {
                ser = new BinaryFormatter();
                _form = (FormSizes)ser.Deserialize(os);
                os.Close();
            }
            catch
            {
                os.Close();
                return -1;
            }
            return 1;
        }

        // ============================================================
        // сохранить состав весовой таблицы в файл
        // работает путем сериализации
        public static bool StoreScales(ScalesList _scales)
        {
            // открытие файла на запись
            FileStream os;
            string FileName;
            try
            {
                // Here path building is inside the try, so a folder error returns false instead of
                // throwing.
                FileName = GetFileScale();
                os = new FileStream(FileName, FileMode.Create);
            }
            catch
            {
                return false;
            }

            // запись в файл состава файла
            IFormatter ser;
            try
            {
                ser = new BinaryFormatter();
                ser.Serialize(os, _scales);
                os.Close();
            }
            catch
            {
                os.Close();
                return false;
            }
            return true;
        }

        // восстановить состав весовой таблицы
        public static int RestoreScales(out ScalesList _scales)
        {
            _scales = null;
            // The path is computed again for the open below, and each computation repeats the
            // directory check.
            if (!File.Exists(GetFileScale()))
                return 0;

            FileStream os;
            try
            {
                os = new FileStream(GetFileScale(), FileMode.Open);
            }
            catch
            {
                return -1;
            }

            IFormatter ser;
            try
            {
                ser = new BinaryFormatter();
                _scales = (ScalesList)ser.Deserialize(os);
                os.Close();
            }
            catch
            {
                os.Close();
                return -1;
            }
            return 1;
        }

    }
}
