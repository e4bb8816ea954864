/*
 * Shows a file message as a clickable text block inside msgBorder. The block is measured
 * unconstrained, and its size plus margins is passed to drawClip.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DRALEDEX.comm;
using DRALEDEX.imbo;

namespace DRALEDEX.imcontrol.msginfo
{
    /// <summary>A file message: its name and size; a click opens the file, or its URL.</summary>
    public class JXFileChatCell : ElneVikCell
    {
        public JXFileChatCell(Messageobject message) : base(message)
        {
            var text = new TextBlock
            {
                Text = message.fileName + "\n" + (message.fileSize / 1024.0).ToString("0.#") + " KB",
                Margin = new Thickness(8, 6, 8, 6),
                Cursor = Cursors.Hand
            };
            text.MouseLeftButtonUp += (s, e) =>
            {
                // The local file is opened when it exists. Otherwise the message content is
                // started, and an empty target opens nothing.
                string target = FileUtil.checkFileExists(message.filePath) ? message.filePath : message.content;
                if (!string.IsNullOrEmpty(target))
                    Process.Start(target);
            };
            msgBorder.Child = text;
            text.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // The 12 and 16 add the TextBlock's vertical margins (6 + 6) and horizontal margins (8
            // + 8) to the measured text.
            drawClip(text.DesiredSize.Height + 12, text.DesiredSize.Width + 16 + 7, true);
        }
    }
}
