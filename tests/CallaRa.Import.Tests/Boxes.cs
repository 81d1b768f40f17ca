/*
 * Runs an action while a WinForms timer, every 100 ms, sets the given DialogResult on each open
 * modal form, which closes it. It returns how many forms were answered.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace CallaRa.Import.Tests
{
    /// <summary>
    /// 代替用户回答消息框：运行期间定时以给定结果关闭打开的模态窗口，返回回答的次数
    /// </summary>
    public static class Boxes
    {
        public static int Answer(DialogResult answer, Action act)
        {
            int count = 0;
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        count++;
                        form.DialogResult = answer;
                    }
                };
                timer.Start();
                // The timer only ticks while a message loop runs inside act, such as that of a
                // modal dialog or Application.DoEvents.
                act();
            }
            return count;
        }
    }
}
