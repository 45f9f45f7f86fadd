/*
 * Text boxes that refuse characters outside a per-class character set, checked on each typed key,
 * on paste and whenever Text is assigned in code. GuardedTextBox holds the filtering, and
 * subclasses supply CharacterSetIsValid and may widen StringContentIsValid into a whole-value
 * check, as HostnameTextBox does. Typing and pasting test only the character set, so a value can
 * hold only allowed characters and still fail ContentIsValid, which is the full check.
 */
using System;
using System.ComponentModel;
using System.Media;
using System.Windows.Forms;

namespace Sylelin.Networking.Gateway.Controls
{
    public class GuardedTextBox : TextBox
    {
        private IContainer components;

        #region Construction

        public GuardedTextBox()
        {
            InitializeComponent();
        }

        #endregion  // Construction

        #region Properties

        public override string Text
        {
            get
            {
                return base.Text;
            }

            // Text set in code goes through the full StringContentIsValid check, and a value that
            // fails is replaced with an empty string, so the caller gets no error.
            set
            {
                if (!StringContentIsValid(value))
                {
                    base.Text = string.Empty;
                }
                else
                {
                    base.Text = value;
                }
            }
        }

        #endregion  // Properties

        #region Methods

        public bool ContentIsValid()
        {
            return StringContentIsValid(this.Text);
        }

        protected void DenyTypedCharacter(KeyPressEventArgs e)
        {
            SystemSounds.Hand.Play();
            e.Handled = true;
        }

        /// <summary>
        /// Defaults to the character-set check; overrides can add rules on length or structure.
        /// </summary>
        protected virtual bool StringContentIsValid(string str)
        {
            return this.CharacterSetIsValid(str);
        }

        /// <summary>
        /// The base accepts nothing, so a GuardedTextBox used directly rejects every typed
        /// character and clears every value set in code.
        /// </summary>
        protected virtual bool CharacterSetIsValid(string val)
        {
            return false;
        }

        #endregion  // Methods

        #region Events

        protected override void WndProc(ref Message m)
        {
            const int WM_PASTE = 0x0302;

            // The whole clipboard text must pass the character set. If it does not, the message is
            // dropped before the base control sees it, so nothing is pasted and a beep sounds.
            // Under the subclasses' patterns, which need at least one character, an empty
            // clipboard also fails.
            if (m.Msg == WM_PASTE)
            {
                // Get the clipboard contents
                string text = Clipboard.GetText();
                if (!CharacterSetIsValid(text))
                {
                    SystemSounds.Hand.Play();
                    return;
                }
            }

            base.WndProc(ref m);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            const char BACKSPACE = '\u0008';
            const char COPY = '\u0003';
            const char CUT = '\u0018';
            const char PASTE = '\u0016';

            char ch = e.KeyChar;
            string temp = new string(ch, 1);

            // Each key is tested as a one-character string. Backspace and the Ctrl+C, Ctrl+X and
            // Ctrl+V control characters fail that test, but they are let through so that editing
            // and clipboard shortcuts are not blocked here.
            if (!this.CharacterSetIsValid(temp))
            {
                if (ch != BACKSPACE && ch != COPY && ch != CUT && ch != PASTE)
                {
                    DenyTypedCharacter(e);
                }
            }

            // Runs even for a denied key, so KeyPress handlers still see it, with Handled already
            // set.
            base.OnKeyPress(e);
        }

        #endregion  // Events

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
        }
    }

    #region GuardedTextBox Derivations

    #region AeTitleTextBox

    public class AeTitleTextBox : GuardedTextBox
    {
        private const int MAX_LENGTH = 16;

        /// <summary>
        /// Accepts one or more printable ASCII characters from space to tilde, leaving out only the
        /// backslash.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _regexForValidCharacters
            = new System.Text.RegularExpressions.Regex(@"^[\x20-\x5B\x5D-\x7E]+$");

        private IContainer components;

        public AeTitleTextBox()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// The getter always reports 16, and the setter ignores its value and forces the base limit
        /// back to 16, so neither the designer nor callers can change the limit.
        /// </summary>
        public override int MaxLength
        {
            get
            {
                return MAX_LENGTH;
            }

            set
            {
                base.MaxLength = MAX_LENGTH;
            }
        }

        #endregion  // Properties

        #region GuardedTextBox Overrides

        protected override bool CharacterSetIsValid(string val)
        {
            return _regexForValidCharacters.IsMatch(val);
        }

        #endregion  // GuardedTextBox Overrides

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.MaxLength = MAX_LENGTH;
            this.ResumeLayout(false);
        }
    }

    #endregion  // AeTitleTextBox

    #region DigitalTextBox

    public class DigitalTextBox : GuardedTextBox
    {
        /// <summary>
        /// Digits only. At least one is required, so an empty string fails.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _regexForValidCharacters
             = new System.Text.RegularExpressions.Regex(@"^[0-9]+$");

        private IContainer components;

        public DigitalTextBox()
        {
            InitializeComponent();
        }

        #region GuardedTextBox Overrides

        protected override bool CharacterSetIsValid(string val)
        {
            return _regexForValidCharacters.IsMatch(val);
        }

        #endregion  // GuardedTextBox Overrides

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
        }
    }

    #endregion  // DigitalTextBox

    #region HostnameTextBox

    public class HostnameTextBox : GuardedTextBox
    {
        /// <summary>
        /// Limits for the whole name and for each dot-separated label, used by
        /// StringContentIsValid.
        /// </summary>
        const int MAX_LENGTH = 255;
        const int MAX_GROUP_LEN = 63;
        /// <summary>
        /// The %-: range covers every character from '%' to ':', which includes the hyphen, the
        /// slash and the digits. Where a hyphen may appear is checked separately.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _regexForValidCharacters
            = new System.Text.RegularExpressions.Regex(@"^[%-:._0-9A-Za-z]+$");

        private IContainer components;

        public HostnameTextBox() : base()
        {
            InitializeComponent();
        }

        #region Properties

        public override int MaxLength
        {
            get
            {
                return MAX_LENGTH;
            }

            set
            {
                base.MaxLength = MAX_LENGTH;
            }
        }

        #endregion  // Properties

        #region GuardedTextBox Overrides

        /// <summary>
        /// Rules in order: length from 2 to 255, the character set, no leading or trailing hyphen,
        /// then each dot-separated label from 1 to 63 characters. For example, "ab" passes, "a"
        /// fails on length, "-ab" fails on the hyphen, and "a..b" or "a." fails on the empty label
        /// that Split produces.
        /// </summary>
        protected override bool StringContentIsValid(string str)
        {
            if ((str.Length < 2) || (MAX_LENGTH < str.Length))
            {
                return false;
            }

            if (!CharacterSetIsValid(str))
            {
                return false;
            }

            if (str[0] == '-' ||
                str[str.Length - 1] == '-')
            {
                return false;
            }

            string[] hostnameGroup = str.Split('.');

            foreach (string val in hostnameGroup)
            {
                if ((val.Length == 0) || (MAX_GROUP_LEN < val.Length))
                {
                    return false;
                }
            }

            return true;
        }

        protected override bool CharacterSetIsValid(string val)
        {
            return _regexForValidCharacters.IsMatch(val);
        }

        #endregion  // GuardedTextBox Overrides

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
        }
    }

    #endregion  // HostnameTextBox

    #endregion  // GuardedTextBox Derivations
}
