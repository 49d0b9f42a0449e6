// Stand-in for Novacode DocX 1.0 (DocX, Image, Picture, Paragraph, Formatting,
// MatchFormattingOptions): only the members Quavelix.Domain's WordExportManager calls, handing on to
// DocumentFormat.OpenXml. Text is replaced run by run, or across the runs of a paragraph when a
// match spans them; the replacement text is taken literally.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Novacode
{
    public enum MatchFormattingOptions
    {
        ExactMatch,
        SubsetMatch
    }

    /// <summary>
    /// Text formatting; only passed as null by the callers.
    /// </summary>
    public class Formatting
    {
    }

    public class DocX : IDisposable
    {
        private readonly WordprocessingDocument _document;

        private DocX(WordprocessingDocument document)
        {
            _document = document;
        }

        /// <summary>
        /// Opens a .docx for editing; nothing is written until Save.
        /// </summary>
        public static DocX Load(string filename)
        {
            return new DocX(WordprocessingDocument.Open(filename, true, new OpenSettings { AutoSave = false }));
        }

        private W.Body Body
        {
            get { return _document.MainDocumentPart.Document.Body; }
        }

        public List<Paragraph> Paragraphs
        {
            get { return Body.Descendants<W.Paragraph>().Select(p => new Paragraph(p)).ToList(); }
        }

        public void ReplaceText(string searchValue, string newValue, bool trackChanges, RegexOptions options, Formatting newFormatting, Formatting matchFormatting, MatchFormattingOptions fo)
        {
            foreach (Paragraph paragraph in Paragraphs)
            {
                paragraph.Replace(new Regex(searchValue, options), newValue);
            }
        }

        /// <summary>
        /// Adds the picture file to the document's parts; it shows only once a Picture of it is
        /// inserted.
        /// </summary>
        public Image AddImage(string filename)
        {
            string extension = Path.GetExtension(filename).ToLowerInvariant();
            ImagePartType type = extension == ".png" ? ImagePartType.Png : extension == ".gif" ? ImagePartType.Gif : ImagePartType.Jpeg;
            ImagePart part = _document.MainDocumentPart.AddImagePart(type);
            byte[] bytes = File.ReadAllBytes(filename);
            using (var stream = new MemoryStream(bytes))
            {
                part.FeedData(stream);
            }
            return new Image(_document.MainDocumentPart.GetIdOfPart(part), bytes);
        }

        public void Save()
        {
            _document.MainDocumentPart.Document.Save();
            _document.Save();
        }

        public void Dispose()
        {
            _document.Dispose();
        }
    }

    public class Image
    {
        private readonly string _id;
        private readonly int _width = 640;
        private readonly int _height = 440;

        internal Image(string id, byte[] bytes)
        {
            _id = id;
            // A PNG header gives the size in pixels; other formats keep the default size.
            if (bytes.Length > 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
            {
                _width = (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19];
                _height = (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23];
            }
        }

        public Picture CreatePicture()
        {
            return new Picture(_id, _width, _height);
        }
    }

    /// <summary>
    /// A view of an Image: size in pixels.
    /// </summary>
    public class Picture
    {
        private static uint _nextId = 1;

        internal Picture(string id, int width, int height)
        {
            Id = id;
            Width = width;
            Height = height;
        }

        internal string Id { get; private set; }
        public int Width { get; set; }
        public int Height { get; set; }

        internal W.Run CreateRun()
        {
            const long EmuPerPixel = 9525;
            long cx = Width * EmuPerPixel;
            long cy = Height * EmuPerPixel;
            uint id = _nextId++;
            var inline = new DW.Inline(
                new DW.Extent { Cx = cx, Cy = cy },
                new DW.DocProperties { Id = id, Name = "Picture " + id },
                new DW.NonVisualGraphicFrameDrawingProperties(new A.GraphicFrameLocks { NoChangeAspect = true }),
                new A.Graphic(new A.GraphicData(
                    new PIC.Picture(
                        new PIC.NonVisualPictureProperties(
                            new PIC.NonVisualDrawingProperties { Id = id, Name = "image" + id },
                            new PIC.NonVisualPictureDrawingProperties()),
                        new PIC.BlipFill(new A.Blip { Embed = Id }, new A.Stretch(new A.FillRectangle())),
                        new PIC.ShapeProperties(
                            new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = cx, Cy = cy }),
                            new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
            { DistanceFromTop = 0U, DistanceFromBottom = 0U, DistanceFromLeft = 0U, DistanceFromRight = 0U };
            return new W.Run(new W.Drawing(inline));
        }
    }

    public class Paragraph
    {
        private readonly W.Paragraph _paragraph;

        internal Paragraph(W.Paragraph paragraph)
        {
            _paragraph = paragraph;
        }

        public string Text
        {
            get { return string.Concat(_paragraph.Descendants<W.Text>().Select(t => t.Text)); }
        }

        /// <summary>
        /// Puts the picture at the start of the paragraph (index 0) or at its end.
        /// </summary>
        public void InsertPicture(Picture picture, int index)
        {
            W.Run run = picture.CreateRun();
            W.ParagraphProperties properties = _paragraph.GetFirstChild<W.ParagraphProperties>();
            if (index == 0)
            {
                if (properties != null) _paragraph.InsertAfter(run, properties); else _paragraph.PrependChild(run);
            }
            else
            {
                _paragraph.Append(run);
            }
        }

        public void ReplaceText(string oldValue, string newValue)
        {
            Replace(new Regex(Regex.Escape(oldValue)), newValue);
        }

        internal void Replace(Regex regex, string newValue)
        {
            List<W.Text> texts = _paragraph.Descendants<W.Text>().ToList();
            foreach (W.Text text in texts)
            {
                SetText(text, regex.Replace(text.Text, m => newValue ?? string.Empty));
            }
            // A match spread over several runs: the paragraph's text is joined into its first run.
            if (texts.Count > 1 && regex.IsMatch(Text))
            {
                SetText(texts[0], regex.Replace(Text, m => newValue ?? string.Empty));
                foreach (W.Text text in texts.Skip(1))
                {
                    text.Remove();
                }
            }
        }

        private static void SetText(W.Text text, string value)
        {
            text.Text = value;
            text.Space = SpaceProcessingModeValues.Preserve;
        }
    }
}
