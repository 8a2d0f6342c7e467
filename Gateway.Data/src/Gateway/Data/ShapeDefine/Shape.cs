/*
 * Defines the drawable items and their WPF helpers. Each Shape subclass keeps its data in public
 * fields, and many fields are exposed again through properties ending in "A". Each of these
 * properties writes its field and raises PropertyChanged under its own name, but only when the
 * value changes, so bound views see changes only through the A names. ColorToIntConverter turns
 * the packed int in Color into a brush and back. The two validation rules check bound input
 * against inclusive integer bounds.
 */
using GateWay.Base.Xml;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;
using System.ComponentModel;

namespace GateWay.Data.ShapeDefine
{
    /// <summary>
    /// This is the base of every type in this file, holding the center, opacity, packed ARGB color,
    /// tip text and stroke thickness.
    /// </summary>
    public class Shape : BaseNode, INotifyPropertyChanged
    {
        /// <summary>
        /// Writing these fields directly raises no PropertyChanged; only the A properties notify,
        /// and Tips has no such wrapper.
        /// </summary>
        public float CenterX;
        public float CenterY;
        public float Opacity;
        public int Color;
        public string Tips;
        /// <summary>
        /// Raises PropertyChanged with the given name when any handler is attached; every A setter
        /// in the subclasses calls it.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public float CenterXA
        {
            get { return CenterX; }
            set
            {
                // The inequality test suppresses events for unchanged values; since NaN never
                // equals itself, assigning NaN raises the event every time.
                if (CenterX != value)
                {
                    CenterX = value;
                    this.OnPropertyChanged("CenterXA");
                }

            }

        }

        public float CenterYA
        {
            get { return CenterY; }
            set
            {
                if (CenterY != value)
                {
                    CenterY = value;
                    this.OnPropertyChanged("CenterYA");
                }
            }
        }

        public float OpacityA
        {
            get { return Opacity; }
            set
            {
                if (Opacity != value)
                {
                    Opacity = value;
                    this.OnPropertyChanged("OpacityA");
                }
            }
        }

        /// <summary>
        /// Color holds ARGB packed as 0xAARRGGBB, the layout ColorToIntConverter reads.
        /// </summary>
        public int ColorA
        {
            get { return Color; }
            set
            {
                if (Color != value)
                {
                    Color = value;
                    this.OnPropertyChanged("ColorA");
                }
            }
        }

        /// <summary>
        /// Defaults to 1, unlike the numeric fields above, which start at zero.
        /// </summary>
        public float StrokeThickness = 1;

        public float StrokeThicknessA
        {
            get { return StrokeThickness; }
            set
            {
                if (StrokeThickness != value)
                {
                    StrokeThickness = value;
                    this.OnPropertyChanged("StrokeThicknessA");
                }
            }
        }

        /// <summary>
        /// 高亮序号，用于多条数据表格的高亮关联
        /// </summary>
        public string HighLightIndex = "";
    }

    public class ColorToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a boxed int; any other type makes the unboxing cast throw
            // InvalidCastException.
            int val = (int)value;
            // The mask after each shift keeps one byte, so a negative value such as -1, with all
            // bits set, gives opaque white with alpha 255.
            int a = ((val >> 24) & 0xFF);
            int r = ((val >> 16) & 0xFF);
            int g = ((val >> 8) & 0xFF);
            int b = (val & 0xFF);
            return new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromArgb((byte)a, (byte)r, (byte)g, (byte)b));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a SolidColorBrush is accepted; another brush type makes the cast throw.
            System.Windows.Media.SolidColorBrush brush = (System.Windows.Media.SolidColorBrush)value;
            System.Windows.Media.Color c = brush.Color;
            // An alpha of 128 or more shifts into the sign bit and gives a negative int, the same
            // form Convert reads; the byte fields do not overlap, so the additions act as bitwise
            // OR and the round trip restores the color.
            int val = c.A << 24;
            val += (c.R << 16);
            val += (c.G << 8);
            val += c.B;
            return val;
        }
    }


    /// <summary>
    /// Accepts text that parses as a float with the current culture and lies within MinValue and
    /// MaxValue inclusive; with bounds 0 and 100, "100" passes while "100.5" and "abc" fail.
    /// </summary>
    public class RangeValidationRule : ValidationRule
    {
        public int MinValue { get; set; }
        public int MaxValue { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            float retNum = 0;
            if (float.TryParse(value.ToString(), out retNum))
            {
                if (retNum >= MinValue && retNum <= MaxValue)
                { return new ValidationResult(true, null); }
            }
            return new ValidationResult(false, "Validation Failed");
        }
    }

    /// <summary>
    /// Requires non-blank text whose untrimmed length lies within MinValue and MaxValue inclusive;
    /// with bounds 1 and 3, "abc" passes and "abcd" fails, and "   " fails as blank even though its
    /// length is 3.
    /// </summary>
    public class LengthValidationRule : ValidationRule
    {
        public int MinValue { get; set; }
        public int MaxValue { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string strValue = value.ToString();

            if (!(string.IsNullOrEmpty(strValue.Trim())))
            {
                if (strValue.Length >= MinValue && strValue.Length <= MaxValue)
                { return new ValidationResult(true, null); }
            }
            return new ValidationResult(false, "Validation Failed");
        }
    }

    /// <summary>
    /// Adds two radii, each with a notifying wrapper.
    /// </summary>
    public class Circle : Shape
    {
        public float MajorRadius;
        public float MinorRadius;
        public float MajorRadiusA
        {
            get { return MajorRadius; }
            set
            {
                if (MajorRadius != value)
                {
                    MajorRadius = value;
                    this.OnPropertyChanged("MajorRadiusA");
                }
            }
        }
        public float MinorRadiusA
        {
            get { return MinorRadius; }
            set
            {
                if (MinorRadius != value)
                {
                    MinorRadius = value;
                    this.OnPropertyChanged("MinorRadiusA");
                }
            }
        }

    }
    /// <summary>
    /// Adds placement, size and font fields; Content compares by string value in its setter, so
    /// setting equal text raises nothing.
    /// </summary>
    public class Text : Shape
    {
        public string Content;
        public float PositionX;
        public float PositionY;
        public int FontSize;
        public float Width;
        public float Height;

        public string ContentA
        {
            get { return Content; }
            set
            {
                if (Content != value)
                {
                    Content = value;
                    this.OnPropertyChanged("ContentA");
                }
            }
        }

        public float PositionXA
        {
            get { return PositionX; }
            set
            {
                if (PositionX != value)
                {
                    PositionX = value;
                    this.OnPropertyChanged("PositionXA");
                }
            }
        }
        public float PositionYA
        {
            get { return PositionY; }
            set
            {
                if (PositionY != value)
                {
                    PositionY = value;
                    this.OnPropertyChanged("PositionYA");
                }
            }
        }
        public int FontSizeA
        {
            get { return FontSize; }
            set
            {
                if (FontSize != value)
                {
                    FontSize = value;
                    this.OnPropertyChanged("FontSizeA");
                }
            }
        }
        public float WidthA
        {
            get { return Width; }
            set
            {
                if (Width != value)
                {
                    Width = value;
                    this.OnPropertyChanged("WidthA");
                }
            }
        }
        public float HeightA
        {
            get { return Height; }
            set
            {
                if (Height != value)
                {
                    Height = value;
                    this.OnPropertyChanged("HeightA");
                }
            }
        }

    }

    /// <summary>
    /// DataRecord and DataList add plain fields with no notifying wrappers.
    /// </summary>
    public class DataRecord : Shape
    {
        public string Content;
    }

    public class DataList : Shape
    {
        public object[] Colume;
    }


    /// <summary>
    /// Adds width, height, angle and SkewAngleX, each with a notifying wrapper.
    /// </summary>
    public class Rect : Shape
    {
        public float Width;
        public float Height;
        public float Angle;
        /// <summary>
        /// 角度倾斜
        /// </summary>
        public float SkewAngleX;

        /// <summary>
        /// 矩形宽度
        /// </summary>
        public float WidthA
        {
            get { return Width; }
            set
            {
                if (Width != value)
                {
                    Width = value;
                    this.OnPropertyChanged("WidthA");
                }
            }
        }
        /// <summary>
        /// 矩形高度
        /// </summary>
        public float HeightA
        {
            get { return Height; }
            set
            {
                if (Height != value)
                {
                    Height = value;
                    this.OnPropertyChanged("HeightA");
                }
            }
        }
        /// <summary>
        /// 角度
        /// </summary>
        public float AngleA
        {
            get { return Angle; }
            set
            {
                if (Angle != value)
                {
                    Angle = value;
                    this.OnPropertyChanged("AngleA");
                }
            }
        }

        public float SkewAngleXA
        {
            get { return SkewAngleX; }
            set
            {
                if (SkewAngleX != value)
                {
                    SkewAngleX = value;
                    this.OnPropertyChanged("SkewAngleXA");
                }
            }
        }
    }

    /// <summary>
    /// Has the same size fields as Rect but no wrappers. It implements IRect explicitly, so those
    /// members are reachable only through an IRect reference. Writes through them, CenterX and
    /// CenterY included, raise no PropertyChanged.
    /// </summary>
    public class SimpleRect : Shape, GatwWay.Interface.IRect
    {
        public float Width;
        public float Height;
        public float Angle;

        float GatwWay.Interface.IRect.CenterX { get => CenterX; set => CenterX = value; }
        float GatwWay.Interface.IRect.CenterY { get => CenterY; set => CenterY = value; }
        float GatwWay.Interface.IRect.Width { get => Width; set => Width = value; }
        float GatwWay.Interface.IRect.Height { get => Height; set => Height = value; }
        float GatwWay.Interface.IRect.Angle { get => Angle; set => Angle = value; }
    }

    /// <summary>
    /// Adds start and end coordinates plus two flags, all with notifying wrappers.
    /// </summary>
    public class Line : Shape
    {
        public float StartLineX;
        public float StartLineY;
        public float EndLineX;
        public float EndLineY;
        public bool IsDashed;
        public bool IsThroughLine;
        public float StartLineXA
        {
            get { return StartLineX; }
            set
            {
                if (StartLineX != value)
                {
                    StartLineX = value;
                    this.OnPropertyChanged("StartLineXA");
                }
            }
        }
        public float StartLineYA
        {
            get { return StartLineY; }
            set
            {
                if (StartLineY != value)
                {
                    StartLineY = value;
                    this.OnPropertyChanged("StartLineYA");
                }
            }
        }
        public float EndLineXA
        {
            get { return EndLineX; }
            set
            {
                if (EndLineX != value)
                {
                    EndLineX = value;
                    this.OnPropertyChanged("EndLineXA");
                }
            }
        }
        public float EndLineYA
        {
            get { return EndLineY; }
            set
            {
                if (EndLineY != value)
                {
                    EndLineY = value;
                    this.OnPropertyChanged("EndLineYA");
                }
            }
        }
        public bool IsDashedA
        {
            get { return IsDashed; }
            set
            {
                if (IsDashed != value)
                {
                    IsDashed = value;
                    this.OnPropertyChanged("IsDashedA");
                }
            }
        }
        public bool IsThroughLineA
        {
            get { return IsThroughLine; }
            set
            {
                if (IsThroughLine != value)
                {
                    IsThroughLine = value;
                    this.OnPropertyChanged("IsThroughLineA");
                }
            }
        }
    }

    /// <summary>
    /// Point, MicroPoint and Path carry only the base fields, so their type alone tells them apart;
    /// code that also imports System.Windows must qualify Point and Rect.
    /// </summary>
    public class Point : Shape
    {
    }

    /// <summary>
    /// OutLineInfo is typed object, so nothing here constrains what it holds.
    /// </summary>
    public class Outlinepoint:Shape
    {
        public object OutLineInfo;
    }

    /// <summary>
    /// Adds four plain components with no wrappers.
    /// </summary>
    public class Coordinate : Shape
    {
        public float CoorDXVecX;
        public float CoorDXVecY;
        public float CoorDYVecX;
        public float CoorDYVecY;
    }

    public class MicroPoint : Shape
    {
    }

    /// <summary>
    /// Datachart and HsiList hold plain fields only, so changes to them raise no PropertyChanged.
    /// </summary>
    public class Datachart : Shape
    {
        public float VerticalAxis;
    }

    public class HsiList : Shape
    {
        public float ModelHData;
        public float ModelSData;
        public float ModelIData;
        public float SampleHData;
        public float SampleSData;
        public float SampleIData;
    }

    public class Path : Shape
    {
    }
}
