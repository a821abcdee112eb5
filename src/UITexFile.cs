/*
 * Builds a UITex sheet file byte by byte in a fixed buffer and reads values back from a separately
 * imported copy of such a file. nUITexSize is both the write cursor and the length written. The
 * Append methods write at the cursor and advance it, the Set methods write at a given offset and
 * only ever extend it, and SaveUITexFileToLocal writes the first nUITexSize bytes. Reads use only
 * the bytes from ImportUITexFile or the constructor, never the write buffer. dicUITexFileStruct
 * records the byte width of each named field, and sdicGroupData holds group timing sorted by key.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace UITexMaker
{
    /// <summary>
    /// One entry's frame index and delay time, as stored in sdicGroupData.
    /// </summary>
    struct GroupData
    {
        public int nFrameIndex, nDelayTime;
        public GroupData(int nFrameIndex, int nDelayTime)
        {
            this.nFrameIndex = nFrameIndex;
            this.nDelayTime = nDelayTime;
        }
    }

    /// <summary>
    /// A named field's byte width; bytesValue is allocated to that width.
    /// </summary>
    class UITexField
    {
        public int nByteSize;
        public byte[] bytesValue;
        public UITexField(int size)
        {
            nByteSize = size;
            bytesValue = new byte[size];
        }
    }

    class UITexFile
    {
        /// <summary>
        /// The output can hold at most 1048576 bytes; writes past that throw
        /// IndexOutOfRangeException.
        /// </summary>
        private byte[] bytesUITex = new byte[1048576];
        private byte[] bytesUITexImported;
        public Dictionary<string, UITexField> dicUITexFileStruct = new Dictionary<string, UITexField>();
        public string szUITexFilename, szUITgaFilename, szUITxtFilename;
        /// <summary>
        /// Equals 2 after construction, because the "UI" header is appended at that point.
        /// </summary>
        public int nUITexSize;
        public bool bGroupDelayMode;
        public int nFrameCount;
        public int nMaxImageWidth, nMaxImageHeight;
        /// <summary>
        /// Both the outer and the inner keys are sorted ascending by IntComparer.
        /// </summary>
        public SortedDictionary<int, SortedDictionary<int, GroupData>> sdicGroupData = new SortedDictionary<int, SortedDictionary<int, GroupData>>(new IntComparer());
        public UITexFile(string szUITexFilename) : this(szUITexFilename, null)
        {
        }
        public UITexFile(string szUITexFilename, byte[] bytesUITexImported)
        {
            string szFolderPath = Path.GetDirectoryName(szUITexFilename);
            string szFilenameNoExt = Path.GetFileNameWithoutExtension(szUITexFilename);
            this.szUITexFilename = szUITexFilename;
            // The companion files share the folder and base name: dir/sheet.UITex gives
            // dir/sheet.tga and dir/sheet.txt.
            this.szUITgaFilename = Path.Combine(szFolderPath, szFilenameNoExt + ".tga");
            this.szUITxtFilename = Path.Combine(szFolderPath, szFilenameNoExt + ".txt");
            if (bytesUITexImported != null)
                this.bytesUITexImported = bytesUITexImported;
            UITexFileStructInitialize();
        }
        /// <summary>
        /// The header fields add up to 92 bytes, each frame's five fields to 20, and the three
        /// group fields to 12. Only the 2-byte "UI" header is written here, and it lands at offset
        /// 0 because nUITexSize is still 0.
        /// </summary>
        private void UITexFileStructInitialize()
        {
            dicUITexFileStruct.Add("FileHeader", new UITexField(2));
            AppendString("UI", dicUITexFileStruct["FileHeader"].nByteSize);
            dicUITexFileStruct.Add("GroupDelayMode", new UITexField(2));
            dicUITexFileStruct.Add("ImageWidth", new UITexField(4));
            dicUITexFileStruct.Add("ImageHeigth", new UITexField(4));
            dicUITexFileStruct.Add("FrameCount", new UITexField(4));
            dicUITexFileStruct.Add("GroupCount", new UITexField(4));
            dicUITexFileStruct.Add("FileSize", new UITexField(4));
            dicUITexFileStruct.Add("FileName", new UITexField(64));
            dicUITexFileStruct.Add("EndsOfHeaderSpace", new UITexField(4));
            // First Frame
            dicUITexFileStruct.Add("FrameX", new UITexField(4));
            dicUITexFileStruct.Add("FrameY", new UITexField(4));
            dicUITexFileStruct.Add("FrameWidth", new UITexField(4));
            dicUITexFileStruct.Add("FrameHeight", new UITexField(4));
            dicUITexFileStruct.Add("EndsOfFrameSpace", new UITexField(4));
            dicUITexFileStruct.Add("GroupFrameCount", new UITexField(4));
            dicUITexFileStruct.Add("GroupFrameIndex", new UITexField(4));
            dicUITexFileStruct.Add("GroupFrameDelay", new UITexField(4));
        }
        /// <summary>
        /// Import UITex file to the Memory
        /// </summary>
        public bool ImportUITexFile()
        {
            try
            {
                // FileShare.None refuses other opens while this read runs. Any exception,
                // including a missing file, is shown in a message box and the method returns
                // false.
                using (FileStream fs = new FileStream(szUITexFilename, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    bytesUITexImported = new byte[(int)fs.Length];
                    fs.Read(bytesUITexImported, 0, (int)fs.Length);
                    fs.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\n\n" + szUITexFilename, "UITex文件读取错误");
            }
            return false;
        }
        /// <summary>
        /// Modify UITex Memory Index(pointer)
        /// </summary>
        /// <param name="nSizeOffset">
        /// Difference between Size Before And After Modifying UI Frame
        /// </param>
        public void ModifyUITexSize(int nSizeOffset)
        {
            // A negative offset moves the cursor back, so later appends overwrite bytes already
            // written.
            nUITexSize += nSizeOffset;
        }
        /// <summary>
        /// Add Value To UITex Memory And Modify UITex Size
        /// </summary>
        public void AppendString(string szValue, int nLength)
        {
            if (nLength <= 0)
                return;
            // Text is written in the system ANSI code page, then cut or zero-padded to nLength; an
            // empty string fills the whole field with zeros.
            byte[] bytes = Encoding.Default.GetBytes(szValue);
            for (int i = 0; i < nLength; i++)
            {
                if (i < bytes.Length)
                    bytesUITex[nUITexSize + i] = bytes[i];
                else
                    bytesUITex[nUITexSize + i] = 0;
            }
            nUITexSize += nLength;
        }
        public void AppendInteger(int nValue, int nLength)
        {
            if (nLength <= 0)
                return;
            // BitConverter gives the bytes in the machine's order. nLength 2 keeps the first two
            // bytes, and a length above 4 pads with zeros. On a little-endian machine, 300 with
            // nLength 2 writes 0x2C, 0x01.
            byte[] bytes = BitConverter.GetBytes(nValue);
            if (bytes.Length <= 0)
                return;
            for (int i = 0; i < nLength; i++)
            {
                if (i < bytes.Length)
                    bytesUITex[nUITexSize + i] = bytes[i];
                else
                    bytesUITex[nUITexSize + i] = 0;
            }
            nUITexSize += nLength;
        }
        /// <summary>
        /// Set string Value, not append.
        /// </summary>
        public void SetString(string szValue, int nLocIndex, int nLength)
        {
            if (nLength <= 0)
                return;
            byte[] bytes = Encoding.Default.GetBytes(szValue);
            for (int i = 0; i < nLength; i++)
            {
                if (i < bytes.Length)
                    bytesUITex[nLocIndex + i] = bytes[i];
                else
                    bytesUITex[nLocIndex + i] = 0;
            }
            // A write inside the bytes already written leaves the size unchanged; a write past the
            // end extends it, so the save includes those bytes.
            if (nLocIndex + nLength > nUITexSize)
                nUITexSize = nLocIndex + nLength;
        }
        /// <summary>
        /// Get string from Memory of imported UITex file.
        /// Each char-array(byte[]) is readonly.
        /// Coding:Default(ANSI).
        /// </summary>
        public string GetStringInImportedBytes(int nLocIndex, int nLength)
        {
            // Needs bytesUITexImported set first. Returns null when the range runs past the
            // imported bytes; zero padding stays in the result as '\0' characters.
            if (nLocIndex >= bytesUITexImported.Length || (nLocIndex + nLength) > bytesUITexImported.Length)
                return null;
            byte[] bytes = new byte[nLength];
            for (int i = 0; i < nLength; i++)
                bytes[i] = bytesUITexImported[nLocIndex + i];
            return Encoding.Default.GetString(bytes);
        }
        /// <summary>
        /// Set Value to UITex Memory.
        /// </summary>
        public void SetInteger(int nValue, int nLocIndex, int nLength)
        {
            if (nLength <= 0)
                return;
            byte[] bytes = BitConverter.GetBytes(nValue);
            if (bytes.Length <= 0)
                return;
            for (int i = 0; i < nLength; i++)
            {
                if (i < bytes.Length)
                    bytesUITex[nLocIndex + i] = bytes[i];
                else
                    bytesUITex[nLocIndex + i] = 0;
            }
            if (nLocIndex + nLength > nUITexSize)
                nUITexSize = nLocIndex + nLength;
        }
        public int GetIntegerInImportedBytes(int nLocIndex, int nLength)
        {
            if (nLocIndex >= bytesUITexImported.Length || nLocIndex + nLength > bytesUITexImported.Length)
                return -1;
            byte[] bytes = new byte[nLength];
            for (int i = 0; i < nLength; i++)
                bytes[i] = bytesUITexImported[nLocIndex + i];
            // Only 2- and 4-byte widths decode. 2-byte values are signed, so 0xFFFF reads as -1,
            // the same value returned for an out-of-range read or any other width.
            if (nLength == sizeof(UInt16))
                return BitConverter.ToInt16(bytes, 0);
            if (nLength == sizeof(UInt32))
                return BitConverter.ToInt32(bytes, 0);
            return -1;
        }
        public void SaveUITexFileToLocal()
        {
            // FileMode.Create overwrites an existing file, and exceptions here reach the caller.
            using (FileStream fs = new FileStream(szUITexFilename, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                fs.Write(bytesUITex, 0, nUITexSize);
                fs.Close();
            }
        }
    }
}
