/*
 * Message packs a progress value and content bytes into one array, with progress at index 0 and
 * content from index 1. Setting MessageBytes splits such an array back into the two parts.
 */
using System;

namespace System.MessagingCE
{
    public class Message
    {
        private byte[] mBytes;            // All bytes in the Message
        private byte[] mMsgContentBytes;  // Bytes of content in the Message
        private byte  mProgValBytes;      // Bytes of progress value in the Message

        /// <summary>
        /// Stored and returned as given; nothing here acts on it.
        /// </summary>
        private bool mIsAlert = false;	// Message alert state 


        public Message() : this(null, false) { }
        public Message(byte[] bytes) : this(bytes, false) { }
        public Message(byte[] bytes, bool isAlert) :this(-1, bytes, isAlert) {}

        public Message(int nPersent, byte[] bytes, bool isAlert)
        {
            this.mMsgContentBytes = bytes;
            // The shorter constructors pass -1, which casts to 255, so ProgressVal reports 255 for
            // them.
            this.mProgValBytes = (byte)nPersent;
            int content_len;
            if (bytes == null)
            {
                // With null content, MessageBytes and MsgContent stay null while the progress
                // value is still kept.
                content_len = 0;
                this.mBytes = null;
            }
            else
            {
                content_len = bytes.Length;
                this.mBytes = new byte[content_len + 1];

                // Progress 50 with content {0x41, 0x42} gives {50, 0x41, 0x42}. MsgContent keeps a
                // reference to the caller's array, not the copy.
                Buffer.BlockCopy(this.mMsgContentBytes, 0, this.mBytes, 1, content_len);
                this.mBytes[0] = this.mProgValBytes;
            }

            this.mIsAlert = isAlert;

            return;
        }

        public bool IsAlert
        {
            get { return this.mIsAlert; }
            set { this.mIsAlert = value; }
        }

        // MessageBytes
        public virtual byte[] MessageBytes
        {
            get { return this.mBytes; }
            set {
                this.mBytes = value;
                // The value must hold at least one byte, because index 0 is read without a check;
                // a one-byte array gives empty content.
                this.mProgValBytes = this.mBytes[0];

                int content_len = this.mBytes.Length - 1; // For Progress value begins with 0

                this.mMsgContentBytes = new byte[content_len];

                Buffer.BlockCopy(this.mBytes, 1, this.mMsgContentBytes, 0, content_len);
            }
        }

        public byte[] MsgContent
        {
            get
            {
                return this.mMsgContentBytes;
            }
        }

        public int ProgressVal // Progress bar value
        {
            // Returns the byte as an int, so the value is always 0 to 255.
            get { return this.mProgValBytes; }
        }
    }
}
