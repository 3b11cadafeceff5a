using System.Windows.Forms;


namespace ScalesView
{
    class Messages
    {
        #region MessageBox

        /// <summary>
        /// Вывод сообщение об ошибке в формат "MessageBox"
        /// </summary>
        /// <param name="_error">Строка сообщения об ошибке.</param>
        public static void MessageError(string _error)
        {
            // Errors and warnings share the same caption; only the icon tells them apart.
            MessageBox.Show(_error, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        /// <summary>
        /// Вывод предупредителного сообщения об ошибке в формат "MessageBox"
        /// </summary>
        /// <param name="_error">Строка сообщения об ошибке.</param>
        public static void MessageWarning(string _error)
        {
            // Uses the same caption as MessageError, so callers distinguish severity by icon
            // alone.
            MessageBox.Show(_error, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        #endregion
    }
}
