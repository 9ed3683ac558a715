// Stand-in for Microsoft Office: Word (Microsoft.Office.Interop.Word), the parts of a document's text:
// ranges, DOCVARIABLE fields, document variables and pictures (file format: see Word.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// A part of a document's text, from Start to End.
    /// </summary>
    public class Range
    {
        private _Document document;

        internal Range(_Document doc, int start, int end)
        {
            document = doc;
            doc.TakeText();
            Start = Math.Max(0, Math.Min(start, doc.Body.Length));
            End = Math.Max(Start, Math.Min(end, doc.Body.Length));
        }

        /// <summary>
        /// Start position.
        /// </summary>
        public int Start { get; private set; }

        /// <summary>
        /// End position.
        /// </summary>
        public int End { get; private set; }

        /// <summary>
        /// The text (fields and pictures as their markers); setting it replaces the range.
        /// </summary>
        public string Text
        {
            get
            {
                return document.Body.Substring(Start, End - Start);
            }
            set
            {
                Replace(value ?? string.Empty);
            }
        }

        /// <summary>
        /// The text with its fields and pictures; setting it to another range copies that range here.
        /// </summary>
        public Range FormattedText
        {
            get
            {
                return this;
            }
            set
            {
                string text = value.Text;
                if (value.document != document)
                {
                    foreach (Match m in _Document.FieldPattern.Matches(text))
                    {
                        string name = m.Groups[1].Value;
                        if (value.document.VariableValues.ContainsKey(name) && !document.VariableValues.ContainsKey(name))
                        {
                            document.VariableValues[name] = value.document.VariableValues[name];
                        }
                    }
                    text = _Document.PicturePattern.Replace(text, delegate(Match m)
                    {
                        InlineShape shape = value.document.Picture(m.Groups[1].Value);
                        return document.AddPicture(shape.AlternativeText, shape.Bytes).Marker;
                    });
                }
                Replace(text);
            }
        }

        /// <summary>
        /// Pictures in the range.
        /// </summary>
        public InlineShapes InlineShapes
        {
            get { return new InlineShapes(document, this); }
        }

        /// <summary>
        /// Adds text at the end of the range, which grows by it.
        /// </summary>
        public void InsertAfter(string Text)
        {
            document.Body = document.Body.Insert(End, Text);
            End += Text.Length;
            document.Changed(End);
        }

        internal void Replace(string text)
        {
            document.TakeText();
            document.Body = document.Body.Substring(0, Start) + text + document.Body.Substring(Math.Min(End, document.Body.Length));
            End = Start + text.Length;
            document.Changed(End);
        }
    }

    /// <summary>
    /// The DOCVARIABLE fields of a document.
    /// </summary>
    public class Fields
    {
        private _Document document;

        internal Fields(_Document doc)
        {
            document = doc;
        }

        /// <summary>
        /// Inserts a field in place of the range; Text is the variable's name (only DOCVARIABLE fields are kept).
        /// </summary>
        public Field Add(Range Range, ref object Type, ref object Text, ref object PreserveFormatting)
        {
            string code = " DOCVARIABLE " + Convert.ToString(Text).Trim() + " ";
            Range.Text = "{" + code + "}";
            return new Field();
        }

        /// <summary>
        /// Updates every field (a field always shows its variable's current value); 0 when all are fine.
        /// </summary>
        public int Update()
        {
            return 0;
        }

        /// <summary>
        /// Replaces every field by its value, as plain text.
        /// </summary>
        public void Unlink()
        {
            document.TakeText();
            document.Body = _Document.FieldPattern.Replace(document.Body, delegate(Match m) { return document.VariableValue(m.Groups[1].Value); });
            document.Changed();
        }
    }

    /// <summary>
    /// One DOCVARIABLE field.
    /// </summary>
    public class Field
    {
        /// <summary>
        /// Updates the field (it always shows its variable's current value).
        /// </summary>
        public bool Update()
        {
            return true;
        }
    }

    /// <summary>
    /// The variables of a document.
    /// </summary>
    public class Variables : IEnumerable
    {
        private _Document document;

        internal Variables(_Document doc)
        {
            document = doc;
        }

        /// <summary>
        /// The variable of that name, or null.
        /// </summary>
        public Variable this[object Index]
        {
            get
            {
                string name = Convert.ToString(Index);
                return document.VariableValues.ContainsKey(name) ? new Variable(document, name) : null;
            }
        }

        /// <summary>
        /// Enumerates the variables.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            List<Variable> list = new List<Variable>();
            foreach (string name in document.VariableValues.Keys)
            {
                list.Add(new Variable(document, name));
            }
            return list.GetEnumerator();
        }

        /// <summary>
        /// Adds a variable (or gives an existing one the new value).
        /// </summary>
        public Variable Add(string Name, ref object Value)
        {
            Variable variable = new Variable(document, Name);
            variable.Value = Convert.ToString(Value);
            return variable;
        }
    }

    /// <summary>
    /// One document variable.
    /// </summary>
    public class Variable
    {
        private _Document document;

        internal Variable(_Document doc, string name)
        {
            document = doc;
            Name = name;
        }

        /// <summary>
        /// Its name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Its value.
        /// </summary>
        public string Value
        {
            get
            {
                return document.VariableValue(Name);
            }
            set
            {
                document.VariableValues[Name] = value ?? string.Empty;
                document.Saved = false;
            }
        }
    }

    /// <summary>
    /// The pictures in a range.
    /// </summary>
    public class InlineShapes : IEnumerable
    {
        private _Document document;
        private Range range;

        internal InlineShapes(_Document doc, Range where)
        {
            document = doc;
            range = where;
        }

        /// <summary>
        /// Enumerates the pictures.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            List<InlineShape> list = new List<InlineShape>();
            foreach (Match m in _Document.PicturePattern.Matches(range.Text))
            {
                list.Add(document.Picture(m.Groups[1].Value));
            }
            return list.GetEnumerator();
        }

        /// <summary>
        /// Puts the picture file in place of this range (or of the Range given), kept in the document.
        /// </summary>
        public InlineShape AddPicture(string FileName, ref object LinkToFile, ref object SaveWithDocument, ref object Range)
        {
            InlineShape shape = document.AddPicture(string.Empty, File.ReadAllBytes(FileName));
            Range where = Range as Range ?? range;
            where.Text = shape.Marker;
            return shape;
        }
    }

    /// <summary>
    /// A picture in the text.
    /// </summary>
    public class InlineShape
    {
        private _Document document;
        private string alternativeText;
        private LineFormat line = new LineFormat();

        internal InlineShape(_Document doc, string id, string altText, byte[] bytes)
        {
            document = doc;
            Id = id;
            alternativeText = altText;
            Bytes = bytes;
        }

        internal string Id { get; private set; }

        internal byte[] Bytes { get; private set; }

        internal string Marker
        {
            get { return "{ PICTURE " + Id + " }"; }
        }

        /// <summary>
        /// The picture's border.
        /// </summary>
        public LineFormat Line
        {
            get { return line; }
        }

        /// <summary>
        /// Text standing for the picture.
        /// </summary>
        public string AlternativeText
        {
            get
            {
                return alternativeText;
            }
            set
            {
                alternativeText = value ?? string.Empty;
                document.Saved = false;
            }
        }

        /// <summary>
        /// Where the picture is in the text.
        /// </summary>
        public Range Range
        {
            get
            {
                int start = document.Body.IndexOf(Marker, StringComparison.Ordinal);
                return start < 0 ? new Range(document, document.Body.Length, document.Body.Length) : new Range(document, start, start + Marker.Length);
            }
        }

        /// <summary>
        /// Removes the picture.
        /// </summary>
        public void Delete()
        {
            Range.Text = string.Empty;
            document.Pictures.Remove(Id);
        }
    }

    /// <summary>
    /// A picture's border.
    /// </summary>
    public class LineFormat
    {
        /// <summary>
        /// Whether the border shows.
        /// </summary>
        public MsoTriState Visible { get; set; }

        /// <summary>
        /// Line style.
        /// </summary>
        public MsoLineStyle Style { get; set; }
    }
}
