/*
 * Writes text to the system clipboard as Unicode text, retrying up to ten times with a 10 ms sleep
 * after each exception; if every attempt fails it returns without reporting anything.
 */
using System.Windows;

namespace LiveResources
{
    class Clipboard
    {
        public static void CopyToClipboard(string text)
        {
            //リトライ回数
            const int threadSleepLoopMax = 10;

            for (int index = 0; index < threadSleepLoopMax; index++)
            {
                try
                {
                    //クリップボードへ格納
                    System.Windows.Clipboard.SetData(DataFormats.UnicodeText, text);
                    //正常に保存できた場合ループを抜ける
                    break;
                }
                catch
                {
                    //失敗した場合、sleepしてループ内の処理をリトライ
                    System.Threading.Thread.Sleep(0x0A);
                }
            }
        }
    }
}
