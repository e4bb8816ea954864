/*
 * Builds a text message as one wrapping TextBlock. The content is split at bracketed codes: a code
 * found in Global's emojiDic becomes a 20 by 20 image, and the text around it becomes Runs. The
 * block is measured within 320 units and its size sizes the clip.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DRALEDEX.commcs;
using DRALEDEX.imbo;
using Image = System.Windows.Controls.Image;

namespace DRALEDEX.imcontrol.msginfo
{
    /// <summary>A text message; each known "[code]" in it is drawn as its emoji.</summary>
    public class JXTextCell : ElneVikCell
    {
        private const double MaxTextWidth = 320;

        public JXTextCell(Messageobject message) : base(message)
        {
            var text = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = MaxTextWidth, Margin = new Thickness(8, 6, 8, 6) };
            int last = 0;
            // The pattern takes a bracketed run without nested brackets, so "hi [smile]!" gives
            // the code "smile".
            foreach (Match code in Regex.Matches(message.content ?? "", @"\[([^\[\]]+)\]"))
            {
                // An unknown code does not advance last, so its bracket text stays in the
                // following Run.
                if (!Global.getinstance().emojiDic.ContainsKey(code.Groups[1].Value))
                    continue;
                // For "a[x]b" with x known, this adds "a", then the image for x, and sets last to
                // 4, so the final Run is "b".
                text.Inlines.Add(new Run(message.content.Substring(last, code.Index - last)));
                text.Inlines.Add(new InlineUIContainer(new Image { Source = Global.getinstance().emojiDic[code.Groups[1].Value], Width = 20, Height = 20 }));
                last = code.Index + code.Length;
            }
            // Null content gives a single empty Run.
            text.Inlines.Add(new Run((message.content ?? "").Substring(last)));
            msgBorder.Child = text;
            // Measuring with the width capped at MaxTextWidth lets wrapping decide the height.
            text.Measure(new Size(MaxTextWidth, double.PositiveInfinity));
            drawClip(text.DesiredSize.Height + 12, text.DesiredSize.Width + 16 + 7, true);
        }
    }
}
