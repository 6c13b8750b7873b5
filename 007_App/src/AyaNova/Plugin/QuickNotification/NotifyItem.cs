/*
 * Holds one row of notification settings: a category, a source, a user name with its user ID, and
 * a Send flag. Each is exposed as a plain get/set property over a private field. The parameterless
 * constructor leaves every field at its default value, and the five-argument constructor fills all
 * of them.
 */
using System;
using System.ComponentModel;

namespace AyaNova.Plugin.QuickNotification
{
    public class NotifyItem
    {
        string _category;
        Guid _userID;
        string _source;
        string _username;
        bool _send;

        public NotifyItem() { }

        /// <summary>
        /// The argument order differs from the property order: userID comes fourth and the send
        /// flag comes last.
        /// </summary>
        public NotifyItem(string category, string source, string username, Guid userID, bool bSend)
        {
            _userID = userID;
            _source = source;
            _username = username;
            _category = category;
            _send = bSend;
        }

        public string Category
        {
            get
            {
                return _category;
            }
            set
            {
                _category = value;
            }
        }

        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }

        /// <summary>
        /// Browsable(false) hides UserID from System.ComponentModel property browsing, such as a
        /// PropertyGrid. The ID can still be read and written in code.
        /// </summary>
        [Browsable(false)]
        public Guid UserID
        {
            get
            {
                return _userID;
            }
            set
            {
                _userID = value;
            }
        }

        public string UserName
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
            }
        }

        public bool Send
        {
            get
            {
                return _send;
            }
            set
            {
                _send = value;
            }
        }
    }
}
