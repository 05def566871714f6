/*
 * Detects a text file's encoding and reads the file with it. ReadAllText first opens the file
 * through GetType to inspect its leading bytes, then reads the whole file with File.ReadAllText;
 * ReadAllTextPrompt wraps that, reporting any exception through Gbl.Error and returning null.
 * Detection checks byte-order marks first and, when none is found, scans up to the first 2000
 * bytes for valid UTF-8 sequences, falling back to Encoding.Default.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace BelsaVo
{
    public static class EncodingHelper
    {

        /// <summary>
        /// A null result means the read failed; an empty file still returns an empty string.
        /// </summary>
        public static string ReadAllTextPrompt(string fileName)
        {
            try
            {
                return ReadAllText(fileName);
            }
            catch (Exception ex)
            {
                Gbl.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// 返回文件的内容
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string ReadAllText(string fileName)
        {
            var enc = GetType(fileName);
            return File.ReadAllText(fileName, enc);
        }

        /// <summary>
        /// 给定文件的路径，读取文件的二进制数据，判断文件的编码类型
        /// </summary>
        /// <param name="fileName">文件路径</param>
        /// <returns>文件的编码类型</returns>
        public static Encoding GetType(string fileName)
        {
            // Opened read-only just for detection; the stream is closed again before
            // File.ReadAllText opens the file a second time.
            FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            Encoding enc = GetType(fs);
            fs.Close();
            return enc;
        }


        /// <summary>
        /// 通过给定的文件流，判断文件的编码类型
        /// </summary>
        /// <param name="fs">文件流</param>
        /// <returns>文件的编码类型</returns>
        public static System.Text.Encoding GetType(FileStream fs)
        {
            Encoding reVal = Encoding.UTF8;
            // Only raw bytes are read, so the reader's own encoding has no effect on detection.
            BinaryReader br = new BinaryReader(fs, Encoding.Default);
            byte[] checkBuffer = br.ReadBytes(4);

            // The marks are checked in this order: FF FE for little-endian UTF-16, FE FF for
            // big-endian UTF-16, and EF BB BF for UTF-8.
            if (checkBuffer.Length >= 2 && checkBuffer[0] == 0xFF && checkBuffer[1] == 0xFE)
            {
                //文本文件是以FF FE开头， Unicode
                reVal = Encoding.Unicode;
            }
            else if (checkBuffer.Length >= 2 && checkBuffer[0] == 0xFE && checkBuffer[1] == 0xFF)
            {
                //文本文件是以FE FF开头， big endian Unicode
                reVal = Encoding.BigEndianUnicode;
            }
            else if (checkBuffer.Length >= 3 && checkBuffer[0] == 0xEF && checkBuffer[1] == 0xBB && checkBuffer[2] == 0xBF)
            {
                //文本文件是以EF BB BF开头， UTF-8
                reVal = Encoding.UTF8;
            }
            else
            {
                // With no mark found, the stream is rewound, because up to 4 bytes were already
                // consumed by the first read.
                fs.Seek(0, SeekOrigin.Begin);
                // Caps the scan at 2000 bytes; a shorter file is read whole, and an empty file
                // passes the UTF-8 test.
                int length = (int)Math.Min(fs.Length, 2000);
                checkBuffer = br.ReadBytes(length);
                //没有任何特征的旧版ASCII文本~~~~
                if (IsUTF8Bytes(checkBuffer))
                    reVal = Encoding.UTF8;
                else
                    reVal = Encoding.Default;
            }

            br.Close();
            return reVal;
        }


        /// <summary>
        /// 判断是否是不带 BOM (Byte Order Mark) 的 UTF-8 格式
        /// </summary>
        /// <param name="data">需要判斷的二進制數據</param>
        /// <returns>是否為 UTF-8 格式</returns>
        static bool IsUTF8Bytes(byte[] data)
        {
            // Bytes still expected for the current character, counting the one being read; 1 means
            // the next byte starts a new character.
            int charByteCounter = 1;//计算当前正分析的字符应还有的字节数
            byte curByte; //当前分析的字节.
            for (int i = 0; i < data.Length; i++)
            {
                curByte = data[i];
                if (charByteCounter == 1)
                {
                    if (curByte >= 0x80)
                    {
                        //判断当前
                        while (((curByte <<= 1) & 0x80) != 0)
                        {
                            charByteCounter++;
                        }
                        //标记位首位若为非0 则至少以2个1开始 如:110XXXXX...........1111110X
                        if (charByteCounter == 1 || charByteCounter > 6)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    //若是UTF-8 此时第一位必须为1
                    if ((curByte & 0xC0) != 0x80)
                    {
                        return false;
                    }
                    charByteCounter--;
                }
            }
            // A sequence cut short at the end of the buffer is not rejected, so a multibyte
            // character split by the 2000-byte limit still passes.
            return true;
        }
    }

}
