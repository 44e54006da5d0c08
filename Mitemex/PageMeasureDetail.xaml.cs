/*
 * Shows the detail page for one sensor reading type at one address. It gathers the matching values
 * into the static DataDetailed list, with their timestamps in DataDetailedTime, and UpdateValues
 * sums them up as max, min and average for a day, week or month window. OnPaintingDetailed paints
 * a SkiaSharp graph whose curve is a spline built by CreateSpline from control points solved in
 * GetCubicBezierCoefficients, with point heights drawn from Random. The Day, Week and Month taps
 * set TimeSelector, reset Tap to 1, repaint and recompute the summary, while a double tap on the
 * canvas only raises Tap, which toggles point markers. Picking a date reloads that date's values
 * through the iAzure dependency service on a worker thread, then swaps both lists and refreshes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Mitemex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageMeasureDetail : ContentPage
    {
        //0 Day
        //1 Week
        //2 Month
        public int TimeSelector = 0;
        /// <summary>
        /// Static, so every instance of this page shares these values; the constructor clears it
        /// and Picker_DateSelected replaces it. Its items are matched to DataDetailedTime by index
        /// only, so both lists must stay in the same order for the windows in UpdateValues to hold.
        /// </summary>
        static List<double> DataDetailed = new List<double>();
        /// <summary>
        /// Timestamps read in parallel with DataDetailed: entry i is taken as the time of
        /// DataDetailed[i].
        /// </summary>
        static List<DateTime> DataDetailedTime = new List<DateTime>();
        /// <summary>
        /// Day the page works on: now in the constructor, the picked date after
        /// Picker_DateSelected. UpdateValues compares only its day of month, while the painter also
        /// reads its month, year and weekday.
        /// </summary>
        DateTime Date = new DateTime();
        bool MonthCheck = false;
        /// <summary>
        /// Number of graph points; it must not exceed the length of collection, or the paint loop
        /// runs past the array and the painter's catch ends the drawing unfinished.
        /// </summary>
        public int n = 52;
        /// <summary>
        /// Graph points kept between paints, so a repaint with Tap other than 1 draws the same
        /// curve and markers as before. X runs 0, 50, 92, 134 and so on, up to 2150 at index 51.
        /// </summary>
        public SKPoint[] collection = new SKPoint[52];
        /// <summary>
        /// Paint mode: 1 means fresh points are generated on the next paint. Each double tap adds
        /// one; even values show markers and guide lines, odd values above 1 hide them, and both
        /// redraw the kept points. Day, Week, Month and date picks set it back to 1.
        /// </summary>
        public int Tap = 1;
        /// <summary>
        /// Type is both the unit used to match readings and the unit shown after each value;
        /// Address stays text and is parsed to int on each comparison.
        /// </summary>
        public string Type = "", Code = "", Address = "";

        /// <summary>
        /// Fills DataDetailed from Support.tmpList, takes today's timestamps, builds the title,
        /// shows the first summary, starts the slide-in and wires the gestures. _name only goes
        /// into the title, and address must parse as an int for any reading to match.
        /// </summary>
        public PageMeasureDetail(string _name, string type, string _code, string address)
        {
            #region SetUp
            // Must come first: every control used below is created by the XAML load.
            InitializeComponent();
            Address = address;
            Code = _code;
            Type = type;

            Date = DateTime.Now;
            DayText.Text = DateTime.Now.Day.ToString();

            // The list is static and would otherwise still hold the values of the last page
            // opened.
            DataDetailed.Clear();
            #endregion

            #region Caricamento Sensori Dettagli
            // One try around the whole scan: a value that fails to parse, or an address that is
            // not a number, stops the scan and keeps only the values added before it.
            try
            {
                foreach (List<cls_DataGUI> measurelists in Support.tmpList)
                {
                    for (int i = 0; i < measurelists.Count; i++)
                    {
                        // int.Parse runs only when the type matches, because && stops at a false
                        // first operand.
                        if (measurelists[i].m_Type == type && measurelists[i].m_Address == int.Parse(address))
                        {
                            // Temperature is parsed as a float, every other type as a double.
                            if (Type == "'C")
                            {
                                // The text comes from the second span of the value's formatted
                                // string. A float widened to double can gain digits, e.g. 21.3f
                                // becomes 21.299999237060547; the one-decimal rounding in
                                // UpdateValues shows it as 21.3 again.
                                DataDetailed.Add(float.Parse(measurelists[i].m_Value.Spans[1].Text));
                            }
                            else
                            {
                                DataDetailed.Add(double.Parse(measurelists[i].m_Value.Spans[1].Text));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            #endregion


            #region Time
            // These timestamps come from today's detailed list, while the values came from
            // Support.tmpList; UpdateValues pairs the two by index.
            DataDetailedTime = Support.DetailedMeasuresListToday.MeasuresTimestamp;


            // The subtitle names the quantity from the unit; "ppm " with its trailing space is a
            // separate unit from "ppm", and an unknown unit shows "?".
            string check = "?";
            switch (Type)
            {
                case "dB":
                    check = "Noise";
                    break;
                case "lx":
                    check = "Lux";
                    break;
                case "Uv":
                    check = "Uv";
                    break;
                case "'C":
                    check = "Temperature";
                    break;
                case "mb":
                    check = "Pressure";
                    break;
                case "%":
                    check = "Humidity";
                    break;
                case "IAQ":
                    check = "Air Quality";
                    break;
                case "ppm":
                    check = "CO2";
                    break;
                case "ppb":
                    check = "VOC";
                    break;
                case "ppm ":
                    check = "CO";
                    break;
                default:
                    check = "?";
                    break;
            }
            // Title: the sensor name in bold 18 over the quantity in gray 12 on the next line.
            FormattedString x = new FormattedString();
            x.Spans.Add(new Span { Text = _name, Font = Font.SystemFontOfSize(18), FontAttributes = FontAttributes.Bold, ForegroundColor = Color.Black });
            x.Spans.Add(new Span { Text = Environment.NewLine + check, Font = Font.SystemFontOfSize(12), ForegroundColor = Color.Gray });
            NameText.FormattedText = x;

            // TimeSelector is still 0 here, so the first summary covers the day of Date.
            UpdateValues();

            #endregion
            // Not awaited: Switch is async void, so the constructor goes on to wire gestures while
            // the 300 ms delay in Down runs.
            Switch();

            #region TapEvents

            back.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => BackTap()) });
            DayLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => DayTap()) });
            WeekLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => WeekTap()) });
            MonthLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => MonthTap()) });

            // The canvas needs two taps in a row; a single tap on it does nothing.
            var tapDetails = new TapGestureRecognizer();
            tapDetails.NumberOfTapsRequired = 2;
            tapDetails.Tapped += DoubleTapCanvas;
            CanvasDetails.GestureRecognizers.Add(tapDetails);
            #endregion
        }

        #region TapFunction

        /// <summary>
        /// The three tab handlers differ only in TimeSelector, MonthCheck, the selector image and
        /// which label turns black. Each sets Tap to 1 before InvalidateSurface so the next paint
        /// generates new points with markers hidden.
        /// </summary>
        public void DayTap()
        {
            Tap = 1;
            TimeSelector = 0;
            MonthCheck = false;
            CanvasDetails.InvalidateSurface();
            Selector.Source = "DayWeekMonth.png";
            DayLabel.TextColor = Color.Black;
            WeekLabel.TextColor = Color.Gray;
            MonthLabel.TextColor = Color.Gray;
            // Recomputes max, min and average for the new window; the repaint above is only
            // requested and happens later.
            UpdateValues();
        }
        public void WeekTap()
        {
            Tap = 1;
            TimeSelector = 1;
            MonthCheck = false;
            CanvasDetails.InvalidateSurface();
            Selector.Source = "DayWeekMonth2.png";
            DayLabel.TextColor = Color.Gray;
            WeekLabel.TextColor = Color.Black;
            MonthLabel.TextColor = Color.Gray;
            UpdateValues();
        }
        public void MonthTap()
        {
            Tap = 1;
            TimeSelector = 2;
            MonthCheck = true;
            CanvasDetails.InvalidateSurface();
            Selector.Source = "DayWeekMonth3.png";
            DayLabel.TextColor = Color.Gray;
            WeekLabel.TextColor = Color.Gray;
            MonthLabel.TextColor = Color.Black;
            UpdateValues();
        }



        /// <summary>
        /// Collects into tempoList the readings that fall in the window chosen by TimeSelector and
        /// writes max, min and average into the three labels. Any TimeSelector other than 0, 1 or 2
        /// leaves tempoList empty, so the labels show "...".
        /// </summary>
        public void UpdateValues()
        {
            List<double> tempoList = new List<double>();
            // TEMPO PER WEEK E MONTH //
            if (TimeSelector == 0)
            {
                if (DataDetailed.Count > 0)
                {
                    for (int i = 0; i < DataDetailed.Count; i++)
                    {
                        try
                        {
                            // Only the day of month is compared, not month or year; a missing
                            // timestamp throws inside the try and that reading is skipped.
                            if (DataDetailedTime[i].Day == Date.Day)
                            {
                                tempoList.Add(DataDetailed[i]);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            if (TimeSelector == 1)
            {
                if (DataDetailed.Count > 0)
                {
                    // Week and month start counting from the day of the last timestamp and go
                    // back from the newest reading. Each change of day from the last kept reading
                    // adds one. Readings are kept while fewer than 7 (or 31) changes have been
                    // seen, and counter only moves on kept readings.
                    int counter = DataDetailedTime[DataDetailedTime.Count - 1].Day;
                    int dayChanges = 0;
                    for (int i = DataDetailed.Count - 1; i >= 0; i--)
                    {

                        try
                        {
                            // Example with days 10, 10, 11, 12 from oldest to newest: counter
                            // starts at 12, the 12 is kept with 0 changes, 11 makes 1, 10 makes 2
                            // and the older 10 stays at 2, so all four are kept. A reading on an
                            // eighth distinct day would reach 7 and be dropped.
                            if (DataDetailedTime[i].Day != counter)
                            {
                                dayChanges++;
                            }
                            if (dayChanges < 7)
                            {
                                tempoList.Add(DataDetailed[i]);
                                counter = DataDetailedTime[i].Day;
                            }

                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            if (TimeSelector == 2)
            {
                if (DataDetailed.Count > 0)
                {
                    // Same walk as the week branch with a limit of 31, so the readings of up to 31
                    // day changes back from the newest reading are kept.
                    int counter = DataDetailedTime[DataDetailedTime.Count - 1].Day;
                    int dayChanges = 0;
                    for (int i = DataDetailed.Count - 1; i >= 0; i--)
                    {

                        try
                        {
                            if (DataDetailedTime[i].Day != counter)
                            {
                                dayChanges++;
                            }
                            if (dayChanges < 31)
                            {
                                tempoList.Add(DataDetailed[i]);
                                counter = DataDetailedTime[i].Day;
                            }

                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            FormattedString maxText = new FormattedString();
            FormattedString minText = new FormattedString();
            FormattedString avgText = new FormattedString();
            string measurement = Type;
            // An empty window, including an empty DataDetailed, shows "..." in place of numbers.
            if (tempoList.Count > 0)
            {
                // Max and min keep one decimal, the average is rounded to a whole number: for
                // 20.14 and 21.06 the labels read 21.1, 20.1 and 21, as the mean 20.6 rounds up.
                maxText.Spans.Add(new Span { Text = Math.Round(tempoList.Max(), 1).ToString(), Font = Font.SystemFontOfSize(44), FontAttributes = FontAttributes.Bold, ForegroundColor = Color.Black });
                minText.Spans.Add(new Span { Text = Math.Round(tempoList.Min(), 1).ToString(), Font = Font.SystemFontOfSize(44), FontAttributes = FontAttributes.Bold, ForegroundColor = Color.Black });
                avgText.Spans.Add(new Span { Text = Math.Round(tempoList.Average()).ToString(), Font = Font.SystemFontOfSize(44), FontAttributes = FontAttributes.Bold, ForegroundColor = Color.Black });

                // Each label is a large bold number followed by the unit in small gray text.
                maxText.Spans.Add(new Span { Text = measurement, Font = Font.SystemFontOfSize(16), ForegroundColor = Color.Gray });
                minText.Spans.Add(new Span { Text = measurement, Font = Font.SystemFontOfSize(16), ForegroundColor = Color.Gray });
                avgText.Spans.Add(new Span { Text = measurement, Font = Font.SystemFontOfSize(16), ForegroundColor = Color.Gray });
                MaxValue.FormattedText = maxText;
                MinValue.FormattedText = minText;
                AvgValue.FormattedText = avgText;
            }
            else
            {
                MaxValue.Text = "...";
                MinValue.Text = "...";
                AvgValue.Text = "...";
            }

            tempoList.Clear();
        }
        /// <summary>
        /// Closes the page by popping the top page of the modal stack, so the page is expected to
        /// have been pushed modally.
        /// </summary>
        public async void BackTap()
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Only the paint mode changes; the points in collection are kept, so the markers land on
        /// the curve already shown.
        /// </summary>
        public void DoubleTapCanvas(object sender, EventArgs e)
        {
            Tap++;
            CanvasDetails.InvalidateSurface();
        }
        #endregion

        private async void Switch()
        {
            await Down();

        }
        /// <summary>
        /// Waits 300 ms, then starts a horizontal scroll of the graph to x 300 and a 600 ms SinOut
        /// move of the scroll view to a vertical offset of 110. Neither animation is awaited, so
        /// both run at once and Down returns as they start.
        /// </summary>
        private async Task Down()
        {
            await Task.Delay(300);
            ScrollGraph.ScrollToAsync(300, 0, true);
            ScrollGraph.TranslateTo(0, 200 - 90, 600, Easing.SinOut);

        }
        /// <summary>
        /// Paints a filled area under a spline through collection, time labels along y 530 for the
        /// chosen window, and, on even Tap values, a dot and a value label at each point.
        /// Everything runs in one try, so any exception ends the paint silently with whatever was
        /// drawn so far.
        /// </summary>
        private void OnPaintingDetailed(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                #region Disegno
                SKSurface surface = e.Surface;
                SKCanvas canvas = surface.Canvas;
                canvas.Clear(SKColors.Transparent);
                // A new Random each paint; heights are regenerated only when Tap is 1.
                Random random = new Random();
                SKPaint paint = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.DarkGray,
                    StrokeWidth = 5
                };
                SKPaint paintBlack = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.Black,
                    StrokeWidth = 5
                };
                SKPaint paintBlackText = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.Black,
                    TextSize = 26
                };
                SKPaint paintRedText = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.Red,
                    TextSize = 26
                };
                paint.StrokeWidth = 10;
                paint.StrokeCap = SKStrokeCap.Round;
                paint.StrokeJoin = SKStrokeJoin.Round;
                paint.StrokeMiter = 1f;

                float max = 0;

                // The fill's outline starts at x 0 and y equal to 2.1 times the view's Height,
                // climbs to y 200, and CreateSpline then adds a line to the first point at y 480.
                max = (float)(CanvasDetails.Height * 2.1);

                SKPath pathMax = new SKPath();
                pathMax.MoveTo(0, max);
                pathMax.LineTo(0, 200);

                float width = 0;

                if (Tap == 1)
                {
                    for (int i = 0; i < n; i++)
                    {
                        SKPoint point = new SKPoint();
                        point.X = width;
                        // Y grows downward, so 480 is the baseline and random heights 60 to 459
                        // sit above it.
                        point.Y = random.Next(60, 460);

                        // The first point is pinned to the baseline so the curve starts on it.
                        if (i == 0)
                            point.Y = 480;

                        // Month view keeps one point per day of the month off the baseline, from
                        // index 10: 31-day months use 10..40, 30-day months 10..39, February
                        // 10..38 in a leap year and 10..37 otherwise; every other index is set to
                        // 480. The later month test is a separate if because February matches
                        // neither of its lists.
                        if (TimeSelector == 2)
                        {
                            if (Date.Month == 2 && DateTime.IsLeapYear(Date.Year))
                            {
                                if (i < 10)
                                {
                                    point.Y = 480;
                                }
                                if (i > 38)
                                {
                                    point.Y = 480;
                                }
                            }
                            else if (Date.Month == 2)
                            {
                                if (i < 10)
                                {
                                    point.Y = 480;
                                }
                                if (i > 37)
                                {
                                    point.Y = 480;
                                }
                            }

                            if (Date.Month == 1 || Date.Month == 3 || Date.Month == 5 || Date.Month == 7 || Date.Month == 8 || Date.Month == 10 || Date.Month == 12)
                            {
                                if (i < 10)
                                {
                                    point.Y = 480;
                                }
                                if (i > 40)
                                {
                                    point.Y = 480;
                                }
                            }
                            else if (Date.Month == 4 || Date.Month == 6 || Date.Month == 9 || Date.Month == 11)
                            {
                                if (i < 10)
                                {
                                    point.Y = 480;
                                }
                                if (i > 39)
                                {
                                    point.Y = 480;
                                }

                            }
                        }


                        collection[i] = point;
                        // The first gap is 50 and the rest 42, so index i above 0 sits at X = 50 +
                        // 42·(i − 1).
                        if (i == 0)
                        {
                            width += 50;
                        }
                        else
                        {
                            width += 42;
                        }
                    }
                }


                // The returned path is pathMax itself, so the spline is appended to it in place.
                CreateSpline(pathMax, collection);

                // Closes the fill past the last point at X 2150: across to 2400 on the baseline,
                // then down and back along y 1800 to x 0, and DrawPath fills the outline in dark
                // gray.
                pathMax.LineTo(2400, 480);
                pathMax.LineTo(2700, 1800);
                pathMax.LineTo(0, 1800);

                canvas.DrawPath(pathMax, paint);
                int counterTime = 0;

                // DayOfWeek maps Sunday to 0, taken here as 7, and Monday to 1. Below, 1..7 are
                // read as Monday..Sunday, going backwards day by day from Date.
                int incrDay = (int)Date.DayOfWeek;
                if (incrDay == 0)
                    incrDay = 7;
                // daysList[0] is Date's weekday and each next entry the day before, so with Date
                // on a Wednesday the names come out Wednesday, Tuesday, Monday, Sunday, Saturday,
                // Friday, Thursday.
                List<int> daysList = new List<int>();
                List<String> dayNames = new List<string>();

                daysList.Add(incrDay);
                for (int i = 1; i < 7; i++)
                {
                    incrDay--;
                    if (incrDay == 0)
                        incrDay = 7;
                    daysList.Add(incrDay);
                }

                for (int i = 0; i < 7; i++)
                {
                    if (daysList[i] == 1)
                        dayNames.Add("Monday");
                    if (daysList[i] == 2)
                        dayNames.Add("Tuesday");
                    if (daysList[i] == 3)
                        dayNames.Add("Wednesday");
                    if (daysList[i] == 4)
                        dayNames.Add("Thursday");
                    if (daysList[i] == 5)
                        dayNames.Add("Friday");
                    if (daysList[i] == 6)
                        dayNames.Add("Saturday");
                    if (daysList[i] == 7)
                        dayNames.Add("Sunday");
                }


                // Month labels count days from 1, while day labels start their hours at 0.
                if (TimeSelector == 2)
                    counterTime = 1;
                for (int i = 0; i < n; i++)
                {
                    if (TimeSelector == 0)
                    {
                        // Day view: a label on every even index from 2 to 50, 25 in all, with
                        // counterTime 0 to 24 shown as hours. Index 2 reads 00.00, index 4 01.00,
                        // and index 50 00.00 again, so the axis opens and closes on midnight.
                        if (i % 2 == 0 && i != 0 && counterTime < 25)
                        {
                            // Single-digit hours get a leading zero, e.g. 7 becomes 07.00.
                            if (counterTime < 10)
                            {
                                canvas.DrawText("0" + counterTime.ToString() + ".00", collection[i].X - 30, 530, paintBlackText);
                            }
                            else
                            {
                                if (counterTime == 24)
                                {
                                    canvas.DrawText("00.00", collection[i].X - 30, 530, paintBlackText);
                                }
                                else
                                {
                                    canvas.DrawText(counterTime.ToString() + ".00", collection[i].X - 30, 530, paintBlackText);
                                }
                            }
                            counterTime++;
                        }
                    }

                    if (TimeSelector == 1)
                    {
                        // Week view: a label every 7 points, oldest day first. dayNames[0] is
                        // Date's own weekday, placed at index 49. The -146 offset puts the name to
                        // the left of its point.
                        switch (i)
                        {
                            case 7:
                                canvas.DrawText(dayNames[6], collection[i].X - 146, 530, paintBlackText);
                                break;
                            case 14:
                                canvas.DrawText(dayNames[5], collection[i].X - 146, 530, paintBlackText);
                                break;
                            case 21:
                                canvas.DrawText(dayNames[4], collection[i].X - 146, 530, paintBlackText);
                                break;
                            case 28:
                                canvas.DrawText(dayNames[3], collection[i].X - 146, 530, paintBlackText);
                                break;
                            case 35:
                                canvas.DrawText(dayNames[2], collection[i].X - 146, 530, paintBlackText);
                                break;
                            case 42:
                                canvas.DrawText(dayNames[1], collection[i].X - 146, 530, paintBlackText);
                                break;
                            case 49:
                                canvas.DrawText(dayNames[0], collection[i].X - 146, 530, paintBlackText);
                                break;
                            default:
                                break;
                        }
                    }
                    // Month labels use the same index ranges as the point heights above, so day 1
                    // sits at index 10 and each number starts at its point's X.
                    if (TimeSelector == 2)
                    {
                        if (Date.Month == 2 && DateTime.IsLeapYear(Date.Year))
                        {
                            if (i > 9 && i < 39)
                            {
                                canvas.DrawText(counterTime.ToString(), collection[i].X - 0, 530, paintBlackText);
                                counterTime++;
                            }
                        }
                        else if (Date.Month == 2)
                        {
                            if (i > 9 && i < 38)
                            {
                                canvas.DrawText(counterTime.ToString(), collection[i].X - 0, 530, paintBlackText);
                                counterTime++;
                            }
                        }

                        if (Date.Month == 1 || Date.Month == 3 || Date.Month == 5 || Date.Month == 7 || Date.Month == 8 || Date.Month == 10 || Date.Month == 12)
                        {
                            if (i > 9 && i < 41)
                            {
                                canvas.DrawText(counterTime.ToString(), collection[i].X - 0, 530, paintBlackText);
                                counterTime++;
                            }
                        }
                        else if (Date.Month == 4 || Date.Month == 6 || Date.Month == 9 || Date.Month == 11)
                        {
                            if (i > 9 && i < 40)
                            {
                                canvas.DrawText(counterTime.ToString(), collection[i].X - 0, 530, paintBlackText);
                                counterTime++;
                            }

                        }
                    }
                }

                var fill = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.Black,
                    TextSize = 22
                };
                var stroke = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Stroke,
                    Color = SKColors.Black,
                    StrokeWidth = 3
                };


                // Markers show on even Tap values only, that is 2, 4 and so on after double taps.
                if (Tap % 2 == 0)
                {

                    // A guide line near the top, from y 20 at the left to y 10 at x 2700, and one
                    // along the baseline at 480.
                    canvas.DrawLine(0, 20, 2700, 10, stroke);

                    canvas.DrawLine(0, 480, 2700, 480, stroke);

                    // Starts at 1, so the pinned first point gets no marker.
                    for (int i = 1; i < n; i++)
                    {
                        SKPath pathPoint = new SKPath();

                        // A short path rising up and to the right of the point; the point's Y, a
                        // canvas coordinate and not a reading, is written along it.
                        pathPoint.MoveTo(collection[i].X + 10, collection[i].Y - 2);
                        pathPoint.LineTo(collection[i].X + 50, collection[i].Y - 50);
                        // In month view markers follow the same day ranges as the labels; the
                        // other views mark every point from 1 to n − 1.
                        if (TimeSelector == 2)
                        {
                            if (Date.Month == 2 && DateTime.IsLeapYear(Date.Year))
                            {
                                if (i > 9 && i < 39)
                                {
                                    canvas.DrawCircle(collection[i].X, collection[i].Y, 7, paintBlack);
                                    canvas.DrawTextOnPath(collection[i].Y.ToString(), pathPoint, 0, 0, fill);
                                }
                            }
                            else if (Date.Month == 2)
                            {
                                if (i > 9 && i < 38)
                                {
                                    canvas.DrawCircle(collection[i].X, collection[i].Y, 7, paintBlack);
                                    canvas.DrawTextOnPath(collection[i].Y.ToString(), pathPoint, 0, 0, fill);
                                }

                            }

                            if (Date.Month == 1 || Date.Month == 3 || Date.Month == 5 || Date.Month == 7 || Date.Month == 8 || Date.Month == 10 || Date.Month == 12)
                            {
                                if (i > 9 && i < 41)
                                {
                                    canvas.DrawCircle(collection[i].X, collection[i].Y, 7, paintBlack);
                                    canvas.DrawTextOnPath(collection[i].Y.ToString(), pathPoint, 0, 0, fill);
                                }
                            }
                            else if (Date.Month == 4 || Date.Month == 6 || Date.Month == 9 || Date.Month == 11)
                            {
                                if (i > 9 && i < 40)
                                {
                                    canvas.DrawCircle(collection[i].X, collection[i].Y, 7, paintBlack);
                                    canvas.DrawTextOnPath(collection[i].Y.ToString(), pathPoint, 0, 0, fill);
                                }

                            }
                        }
                        else
                        {
                            canvas.DrawCircle(collection[i].X, collection[i].Y, 7, paintBlack);
                            canvas.DrawTextOnPath(collection[i].Y.ToString(), pathPoint, 0, 0, fill);
                        }
                    }

                }

                fill.Color = SKColors.White;

                #endregion
            }
            catch (Exception)
            {
            }
        }

        #region Spline
        /// <summary>
        /// Appends a smooth curve through Points to AppendTo, or to a new path started at the first
        /// point when AppendTo is null, and returns that path. With three or more points the X and
        /// Y coordinates are solved separately, and segment i is a cubic from Points[i] to
        /// Points[i+1] with controls (Ax[i], Ay[i]) and (Bx[i], By[i]). One point adds only the
        /// move or line, two add a straight line.
        /// </summary>
        public static SKPath CreateSpline(SKPath AppendTo, params SKPoint[] Points)
        {
            int n = Points.Length;

            // An empty array throws, so callers must pass at least one point.
            if (n == 0)
                throw new ArgumentException("No points provided.", "Points");

            // A given path gets a straight line to the first point, joining the spline to whatever
            // it already holds.
            if (AppendTo == null)
            {
                AppendTo = new SKPath();
                AppendTo.MoveTo(Points[0]);
            }
            else AppendTo.LineTo(Points[0]);

            if (n == 1) return AppendTo;

            if (n == 2)
            {
                AppendTo.LineTo(Points[1]);
                return AppendTo;
            }
            // From here Points has at least three entries, which GetCubicBezierCoefficients needs;
            // for n points it returns n − 1 pairs, one per segment.
            double[] xs = new double[n];
            for (int i = 0; i < n; i++) xs[i] = Points[i].X;
            double[] Ax, Bx;
            GetCubicBezierCoefficients(xs, out Ax, out Bx);

            double[] ys = new double[n];
            for (int i = 0; i < n; i++) ys[i] = Points[i].Y;
            double[] Ay, By;
            GetCubicBezierCoefficients(ys, out Ay, out By);


            for (int i = 0; i < n - 1; i++)
            {
                AppendTo.CubicTo((float)Ax[i], (float)Ay[i], (float)Bx[i], (float)By[i], Points[i + 1].X, Points[i + 1].Y);
            }
            return AppendTo;
        }
        /// <summary>
        /// Solves for the two inner control values A[k] and B[k] of each of the V.Length − 1
        /// segments of a smooth Bezier spline through V. The unknowns are ordered A0, B0, A1, B1
        /// and so on; the equations are eliminated forward, two rows per segment, into Mtrx, then
        /// back-substituted from the last segment to the first. V must hold at least three values,
        /// and CreateSpline only calls it then.
        /// </summary>
        public static void GetCubicBezierCoefficients(double[] V, out double[] A, out double[] B)
        {
            // n counts segments and m rows: 52 values give n = 51 and m = 102.
            int n = V.Length - 1;
            int m = n << 1;

            int i = 0, k = 0;

            double a1, b1, r1, a2, b2, r2, a3, b3, c3, d3, r3, denominator, factor;
            // Each row keeps one off-diagonal coefficient, in column 0 or 1, and its right-hand
            // side in column 2.
            double[,] Mtrx = new double[m, 3];

            A = new double[n];
            B = new double[n];

            // Starting rows: 2·A0 − B0 = V0 for the first end, B0 + A1 = 2·V1 so the slope matches
            // at V1, and A0 − 2·B0 + 2·A1 − B1 = 0 so the bend matches there.
            a1 = 2f;
            b1 = -1f;
            r1 = V[k++];
            a2 = 1f;
            b2 = 1f;
            r2 = 2f * V[k++];
            a3 = 1f;
            b3 = -2f;
            c3 = 2f;
            d3 = -1f;
            r3 = 0f;

            while (true)
            {
                // Divides the first row by its pivot so A_k has coefficient 1, then subtracts it
                // from the third row to remove A_k.
                denominator = 1 / a1;
                a1 = 1;
                b1 *= denominator; r1 *= denominator;
                a3 -= a1; b3 -= b1; r3 -= r1;

                // Removes B_k from the third row using the second row, whose B_k coefficient is 1;
                // the third row is then in A_k+1 and B_k+1 only.
                if (b3 != 0)
                {
                    c3 -= b3 * b2; r3 -= b3 * r2;
                    b3 = 0;
                }

                // Per segment, row i holds B_k's coefficient from A_k's equation and row i+1 holds
                // A_k+1's coefficient from B_k's equation.
                Mtrx[i, 0] = b1; Mtrx[i, 1] = 0; Mtrx[i, 2] = r1; i++;
                Mtrx[i, 0] = a2; Mtrx[i, 1] = b2; Mtrx[i, 2] = r2; i++;

                // Stops with two rows left for the last segment, whose closing row is built
                // differently.
                if (i >= m - 2) break;

                // The reduced third row becomes the first row of the next segment, and fresh slope
                // and bend rows are set up around V[k].
                a1 = c3;
                b1 = d3;
                r1 = r3;

                a2 = 1f;
                b2 = 1f;
                r2 = 2f * V[k++];
                a3 = 1;
                b3 = -2;
                c3 = 2;
                d3 = -1;
                r3 = 0;
            }


            // Closing equation for the last segment, 2*A + B = 2*V_last, where r2 holds V_last
            // and a2 starts at 2. It is folded in and solved directly for the last B.
            a1 = c3; b1 = d3; r1 = r3;
            a2 = 2f; b2 = 0f;
            r2 = V[k++];

            denominator = 1 / a1;
            a1 = 1;
            b1 *= denominator; r1 *= denominator;
            a2 += b1; r2 += r1;
            r2 /= a2; a2 = 1;

            Mtrx[i, 0] = b1; Mtrx[i, 1] = 0; Mtrx[i, 2] = r1; i++;
            Mtrx[i, 0] = a2; Mtrx[i, 1] = b2; Mtrx[i, 2] = r2; i++;

            // k was left one past the last value index; after this it equals n, so the first
            // B[--k] writes B[n − 1].
            --k;
            while (i > 0)
            {
                i--;
                // The last row is already solved, so only earlier odd rows subtract their A_k+1
                // term, using the A value just found in the row below.
                if (i < m - 1)
                {
                    factor = Mtrx[i, 1];
                    if (factor != 0)
                    {
                        Mtrx[i, 1] = 0;
                        Mtrx[i, 2] -= factor * Mtrx[i + 1, 2];
                    }
                }
                B[--k] = Mtrx[i, 2];

                // Then A_k = r1 − b1·B_k from the row above, with B_k taken from the row just
                // solved.
                i--;
                factor = Mtrx[i, 0];
                if (factor != 0)
                {
                    Mtrx[i, 0] = 0;
                    Mtrx[i, 2] -= factor * Mtrx[i + 1, 2];
                }

                A[k] = Mtrx[i, 2];
            }
        }
        #endregion
        /// <summary>
        /// Hides the graph behind the spinner and fetches and filters the picked date's readings
        /// off the UI thread. It then replaces DataDetailed and DataDetailedTime and refreshes the
        /// summary and the graph. Tap is reset first so the repaint generates new points.
        /// </summary>
        private async void Picker_DateSelected(object sender, DateChangedEventArgs e)
        {
            ScrollGraph.Opacity = 0;
            Loading.IsVisible = true;
            Loading.IsRunning = true;
            Tap = 1;
            // Date is set before Task.Run, so the query and the later painting use the picked day.
            DayText.Text = e.NewDate.Day.ToString();
            Date = e.NewDate;
            // The remote query and parsing run on a worker thread. The code after the await
            // touches controls and the shown lists again, so it runs once that work has finished.
            clsDetailedMeasures c = null;
            List<double> values = new List<double>();
            await Task.Run(() =>
            {
                // The query is keyed by Code and Date, with the server, database and credentials
                // held in Support. If it throws, the exception surfaces at the await, the code
                // after it does not run and the spinner stays on.
                c = DependencyService.Get<iAzure>().DetailedData(Code, Date, Support.m_AzureServerName, Support.m_AzureDatabaseName, Support.m_AzureUserId, Support.m_AzurePassword);
                clsCaricamentoSensori loadingDataGUI = new clsCaricamentoSensori();
                List<List<cls_DataGUI>> tmpList = new List<List<cls_DataGUI>>();
                // SelezionaTipo turns each raw sensor list into display items. It runs outside the
                // try, so a failure here also escapes the task.
                foreach (List<cls_Sensor> measurelist in c.Measures)
                {
                    // The picked date's results are kept apart from Support.tmpList, which holds
                    // the readings the page opened with.
                    tmpList.Add(loadingDataGUI.SelezionaTipo(measurelist));
                }

                // Same filter and parsing as the constructor, and likewise one failure ends the
                // scan with the values found so far.
                try
                {
                    foreach (List<cls_DataGUI> measurelists in tmpList)
                    {
                        for (int i = 0; i < measurelists.Count; i++)
                        {
                            if (measurelists[i].m_Type == Type && measurelists[i].m_Address == int.Parse(Address))
                            {
                                if (Type == "'C")
                                {
                                    values.Add(float.Parse(measurelists[i].m_Value.Spans[1].Text));
                                }
                                else
                                {
                                    values.Add(double.Parse(measurelists[i].m_Value.Spans[1].Text));
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
            });

            // The picked date's values and their timestamps replace the shown ones.
            DataDetailed = values;
            // Values and timestamps are set together, since UpdateValues pairs them by index.
            DataDetailedTime = c.MeasuresTimestamp;
            ScrollGraph.Opacity = 1;
            Loading.IsVisible = false;
            Loading.IsRunning = false;
            // The summary uses the current TimeSelector; picking a date does not switch the window
            // back to day.
            UpdateValues();
            CanvasDetails.InvalidateSurface();
        }
    }
}
