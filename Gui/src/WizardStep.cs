using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace Gui
{
    /// <summary>
    /// Třída pro promítnutí do hlavní třídy průvodce instalací, který je základem průvodce.
    /// </summary>
    public class WizardStep : UserControl
    {
        public delegate void ChangeEventHandler();

        /// <summary>
        /// Raised through InvokeChangeButtons without a null check, so a host must subscribe before
        /// a step calls it.
        /// </summary>
        public event ChangeEventHandler Change;

        public event ChangeEventHandler NextStepHandler;

        public DataStore DataStore
        {
            get { return _dataStore; }
        }

        /// <summary>
        /// Enum pro nastavení viditelnosti tlačítek na krocích.
        /// </summary>
        public enum ButtonEnum
        {
            BackButton = 0,
            NextButton = 1,
            CancelButton = 2
        }

        //instance 
        private DataStore _dataStore = DataStore.Instance;

        /// <summary>
        /// Konstruktor pro WizardStep.
        /// </summary>
        public WizardStep()
        {
            
        }

        /// <summary>
        /// Virtuální metoda pro krok vpřed.
        /// </summary>
        /// <returns></returns>
        public virtual bool ForwardStepIn()
        {
            return true;
        }

        /// <summary>
        /// Virtuální metoda pro krok vpřed.
        /// </summary>
        /// <returns></returns>
        public virtual bool ForwardStepOut()
        {
            return true;
        }

        /// <summary>
        /// Virtuální metodada pro krok vzad.
        /// </summary>
        /// <returns></returns>
        public virtual bool BackwardStepIn()
        {
            return true;
        }

        /// <summary>
        /// Virtuální metodada pro krok vzad.
        /// </summary>
        /// <returns></returns>
        public virtual bool BackwardStepOut()
        {
            return true;
        }

        /// <summary>
        /// Metoda na validaci tlačítek.
        /// </summary>
        /// <param name="button"></param>
        /// <returns></returns>
        public virtual bool ValidButtons(ButtonEnum button)
        {
            return true;
        }

        /// <summary>
        /// Metoda pro zrušení kroků.
        /// </summary>
        /// <returns></returns>
        public virtual bool Cancel()
        {
            return true;
        }

        /// <summary>
        /// Metoda invokující změnu tlačítek.
        /// </summary>
        public virtual void InvokeChangeButtons()
        {
            // Throws NullReferenceException when no handler is attached.
            Change.Invoke();
        }

        /// <summary>
        /// Metoda přesouvající průvodce na další krok.
        /// </summary>
        /// <returns></returns>
        public virtual void NextStep()
        {
            // Throws NullReferenceException when no handler is attached.
            NextStepHandler.Invoke();
        }

        /// <summary>
        /// Metoda pro DataGridView na kroku s přerekvizitami.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="headerText"></param>
        /// <param name="columnWidth"></param>
        /// <param name="dataGridView"></param>
        /// <returns></returns>
        public virtual T AddColumn<T>(string headerText, int columnWidth, DataGridView dataGridView)
            where T : DataGridViewColumn, new()
        {
            T column =new T();

            column.HeaderText = headerText;
            // The column is added before sizing; a width of zero or less leaves it to fill the
            // remaining grid width.
            dataGridView.Columns.Add(column);
            if (columnWidth > 0)
            {
                column.Width = columnWidth;
            }
            else
            {
                column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }
            return column;
        }

        /// <summary>
        /// Metoda načtení Icony z resources.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        internal static Icon LoadIconFromResource(string fileName)
        {
            System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            // The resource name is the default namespace plus folder plus fileName, e.g.
            // "Gui.ResourceFiles.setup.ico"; an unknown name gives a null stream and the
            // constructor throws.
            using (Stream iconFileStream = executingAssembly.GetManifestResourceStream("Gui.ResourceFiles." + fileName))
            {
                return new Icon(iconFileStream);
            }
        }

        /// <summary>
        /// Metoda pro načtení Iconky z resources.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        internal static Bitmap LoadBitmapFromResource(string fileName)
        {
            System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            using (Stream imageFileStream = executingAssembly.GetManifestResourceStream("Gui.ResourceFiles." + fileName))
            {
                // The stream is disposed on return, while a GDI+ Bitmap may need its source stream
                // open for its lifetime; a copy of the loaded image does not need it.
                using (Bitmap loaded = new Bitmap(imageFileStream))
                {
                    return new Bitmap(loaded);
                }
            }
        }
    }
}
