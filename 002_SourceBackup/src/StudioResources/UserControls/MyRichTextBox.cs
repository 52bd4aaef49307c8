using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace StudioResources.UserControls
{
    /// <summary>
    /// RichTextBox with the formatting commands of the text widgets (sticky notes, lower thirds).
    /// </summary>
    public class MyRichTextBox : RichTextBox
    {
        /// <summary>
        /// Folder of the project the text belongs to.
        /// </summary>
        public string SavePath { get; set; }

        public bool SelectionIsBold
        {
            get { return FontWeights.Bold.Equals(Selection.GetPropertyValue(TextElement.FontWeightProperty)); }
        }

        public bool SelectionIsItalic
        {
            get { return FontStyles.Italic.Equals(Selection.GetPropertyValue(TextElement.FontStyleProperty)); }
        }

        public bool SelectionIsUnderline
        {
            get { return SelectionHasDecoration(TextDecorationLocation.Underline); }
        }

        public bool SelectionIsStrikethrough
        {
            get { return SelectionHasDecoration(TextDecorationLocation.Strikethrough); }
        }

        public TextAlignment SelectionAligment
        {
            get
            {
                object value = Selection.GetPropertyValue(Paragraph.TextAlignmentProperty);
                return value is TextAlignment ? (TextAlignment)value : TextAlignment.Left;
            }
        }

        public TextMarkerStyle SelectionMarkerStyle
        {
            get
            {
                Paragraph paragraph = Selection.Start.Paragraph;
                ListItem item = paragraph != null ? paragraph.Parent as ListItem : null;
                List list = item != null ? item.Parent as List : null;
                return list != null ? list.MarkerStyle : TextMarkerStyle.None;
            }
        }

        public FontFamily SelectionFontFamily
        {
            get { return Selection.GetPropertyValue(TextElement.FontFamilyProperty) as FontFamily; }
        }

        /// <summary>
        /// Font size of the selection in points, empty when the selection mixes sizes.
        /// </summary>
        public string SelectionFontSizePoints
        {
            get
            {
                object value = Selection.GetPropertyValue(TextElement.FontSizeProperty);
                return value is double ? Math.Round((double)value * 72.0 / 96.0).ToString() : string.Empty;
            }
        }

        public Brush SelectionForeground
        {
            get { return Selection.GetPropertyValue(TextElement.ForegroundProperty) as Brush; }
        }

        public void SetTextBold()
        {
            EditingCommands.ToggleBold.Execute(null, this);
        }

        public void SetTextItalic()
        {
            EditingCommands.ToggleItalic.Execute(null, this);
        }

        public void SetTextUnderline()
        {
            EditingCommands.ToggleUnderline.Execute(null, this);
        }

        public void SetTextStrikethrough()
        {
            bool isStrikethrough = SelectionIsStrikethrough;
            TextDecorationCollection current = Selection.GetPropertyValue(Inline.TextDecorationsProperty) as TextDecorationCollection;
            TextDecorationCollection decorations = new TextDecorationCollection();
            if (current != null)
            {
                decorations.Add(current.Where(d => d.Location != TextDecorationLocation.Strikethrough));
            }
            if (!isStrikethrough)
            {
                decorations.Add(TextDecorations.Strikethrough);
            }
            Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, decorations);
        }

        public void SetTextAlignment(TextAlignment alignment)
        {
            Selection.ApplyPropertyValue(Paragraph.TextAlignmentProperty, alignment);
        }

        public void SetTextBullets()
        {
            EditingCommands.ToggleBullets.Execute(null, this);
        }

        public void SetTextNumbering()
        {
            EditingCommands.ToggleNumbering.Execute(null, this);
        }

        public void SetTextFontFamily(string fontFamily)
        {
            Selection.ApplyPropertyValue(TextElement.FontFamilyProperty, new FontFamily(fontFamily));
        }

        /// <summary>
        /// Sets the font size of the selection, given in points.
        /// </summary>
        public void SetTextFontSize(double size)
        {
            Selection.ApplyPropertyValue(TextElement.FontSizeProperty, size * 96.0 / 72.0);
        }

        public void SetTextForeground(Brush brush)
        {
            Selection.ApplyPropertyValue(TextElement.ForegroundProperty, brush);
        }

        /// <summary>
        /// Makes the selected text a hyperlink to the given address.
        /// </summary>
        public void SetTextLink(string link)
        {
            if (!Selection.IsEmpty)
            {
                new Hyperlink(Selection.Start, Selection.End) { NavigateUri = new Uri(link) };
            }
        }

        /// <summary>
        /// Sets the foreground of the whole text and of the text typed next.
        /// </summary>
        public void SetContentForeground(Brush brush)
        {
            Foreground = brush;
            new TextRange(Document.ContentStart, Document.ContentEnd).ApplyPropertyValue(TextElement.ForegroundProperty, brush);
        }

        /// <summary>
        /// Writes the text with its formatting to a XAML file.
        /// </summary>
        public void CopyContent(string filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (FileStream stream = new FileStream(filePath, FileMode.Create))
            {
                new TextRange(Document.ContentStart, Document.ContentEnd).Save(stream, DataFormats.Xaml);
            }
        }

        private bool SelectionHasDecoration(TextDecorationLocation location)
        {
            TextDecorationCollection decorations = Selection.GetPropertyValue(Inline.TextDecorationsProperty) as TextDecorationCollection;
            return decorations != null && decorations.Any(d => d.Location == location);
        }
    }
}
