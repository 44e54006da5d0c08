/*
 * Shows a station's live readings on a modal page and draws a decorative wave with SkiaSharp. A
 * ten-second timer polls the platform Wi-Fi service through DependencyService, toggles the
 * connect, disconnect and start buttons, and once Start is set writes the service's Wifi() text
 * into the title. Update walks the shared Support.m_ListSensors readings with one running index,
 * shows the reading picked by selector in the large display, fills the temperature and humidity
 * labels, returns the rest as cls_DataGUI rows, then empties the shared list. OnPaintingDetailed
 * builds a 25-point zigzag and smooths it through CreateSpline, which gets its Bezier control
 * points from GetCubicBezierCoefficients.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// SkiaSharp
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Linq;


namespace Mitemex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageLiveMeasures : ContentPage
	{
        public bool StartStop = true;
        /// <summary>
        /// Result of the latest network check in TimerLoop; it stays false until the first tick,
        /// ten seconds after construction.
        /// </summary>
        public bool ConnectedToMitemex = false;
        /// <summary>
        /// Set by the Start button and cleared by TimerLoop whenever the network check fails, so
        /// after a lost connection Start must be pressed again.
        /// </summary>
        public bool Start = false;
        /// <summary>
        /// Reused on every paint pass; its 25 slots match the point count built in
        /// OnPaintingDetailed.
        /// </summary>
        public SKPoint[] collection = new SKPoint[25];
        public List<int> Points = new List<int>();
        /// <summary>
        /// Running index of the reading shown in the large display; Update gives 0 to 9 a title and
        /// unit, and the default 6 is the air-quality reading, the only one that also shows the
        /// image and indicator sphere.
        /// </summary>
        public int selector = 6;
        public PageLiveMeasures()
        {
            InitializeComponent();
            // TimerLoop returns true, so the connection check repeats every 10 seconds for as long
            // as the page is open.
            Xamarin.Forms.Device.StartTimer(new TimeSpan(0, 0, 0, 10, 0), TimerLoop);
        }

        bool TimerLoop()
        {
            // Returning false stops the Device timer. The test looks at the whole modal stack, so
            // polling goes on while PageNetworkList is pushed above this page and ends once this
            // page is popped.
            if (!Application.Current.MainPage.Navigation.ModalStack.Contains(this))
                return false;
            ConnectedToMitemex = DependencyService.Get<iWifi>().CheckNetwork();
            if (ConnectedToMitemex)
            {
                StartButton.IsEnabled = true;
                DisconnectButton.IsEnabled = true;
                ConnectButton.IsEnabled = false;
                // Update also writes AirQualityTitle, so the title shows whichever of the two ran
                // last.
                if (Start)
                    AirQualityTitle.Text = DependencyService.Get<iWifi>().Wifi();
            }
            else
            {
                StartButton.IsEnabled = false;
                // Disconnect stays enabled in both states so the page can still be left.
                DisconnectButton.IsEnabled = true;
                ConnectButton.IsEnabled = true;
                Start = false;
            }
            return true;
        }

        protected override bool OnBackButtonPressed()
        {
            // Consuming the back press keeps the page open; leaving goes through the disconnect
            // handler, whose every branch pops the modal page.
            return true;
        }

        private async void DisconnextButton_Clicked(object sender, EventArgs e)
        {
            // The settings screen is offered only when Disconnect reports true; popping the page
            // also ends TimerLoop on its next tick.
            bool available = DependencyService.Get<iWifi>().Disconnect();
            if(available)
            {
                bool YesNo = await DisplayAlert("Disconnect", "You have been disconnected from your Mitemex station,  do you want to connect to a wifi network?", "Yes", "No");
                if (YesNo)
                {
                    DependencyService.Get<iSettings>().OpenSettings();
                    await Navigation.PopModalAsync();
                }
                else
                    await Navigation.PopModalAsync(); 
            }
            else
                await Navigation.PopModalAsync();
        }

        private void StartButton_Clicked(object sender, EventArgs e)
        {
            // Only sets the flag; the title changes on the next TimerLoop tick, up to ten seconds
            // later, and only while connected.
            Start = true;
        }

        private void Connect_Clicked(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new PageNetworkList());
        }


        /// <summary>
        /// The counter runs across all sensors, so a first sensor with three values takes indices 0
        /// to 2 and the next sensor starts at 3. A null or empty shared list shows an alert and
        /// returns an empty list.
        /// </summary>
        public List<cls_DataGUI> Update()
        {
            List<cls_DataGUI> m_GUI = new List<cls_DataGUI>();

            //leggo l'elenco dei dati per postarli nella listview
            int counter = 0;
            if (Support.m_ListSensors != null)
                if (Support.m_ListSensors.Count > 0)
                {
                    for (int i = 0; i < Support.m_ListSensors.Count; i++)
                        for (int l = 0; l < Support.m_ListSensors[i].m_Values.Count; l++)
                        {
                            cls_DataGUI _GUI = new cls_DataGUI();
                            // The selected index is tested before the fixed temperature (3) and
                            // humidity (5) branches, so when selector is 3 or 5 that value goes to
                            // the large display and the small label keeps its previous text.
                            if (counter == selector)
                            {
                                AirQualityText.Text = (Support.m_ListSensors[i].m_Values[l]).ToString();
                                // An index outside 0 to 9 still shows the number but leaves the
                                // previous title and unit in place.
                                switch (selector)
                                {
                                    case 0:
                                        // noise
                                        AirQualityMeasureUnit.Text = "dB";
                                        AirQualityTitle.Text = "Noise";
                                        break;
                                    case 1:
                                        // light
                                        AirQualityMeasureUnit.Text = "lx";
                                        AirQualityTitle.Text = "Ambient light";
                                        break;
                                    case 2:
                                        // uv
                                        AirQualityMeasureUnit.Text = "UV";
                                        AirQualityTitle.Text = "Ultra violet rays";
                                        break;
                                    case 3:
                                        // temperature
                                        AirQualityMeasureUnit.Text = "'C";
                                        AirQualityTitle.Text = "Temperature";
                                        break;
                                    case 4:
                                        // pressure
                                        AirQualityMeasureUnit.Text = "mb";
                                        AirQualityTitle.Text = "Pressure";
                                        break;
                                    case 5:
                                        // Humidity
                                        AirQualityMeasureUnit.Text = "%";
                                        AirQualityTitle.Text = "Humidity";
                                        break;
                                    case 6:
                                        // IAQ
                                        AirQualityMeasureUnit.Text = "IAQ";
                                        AirQualityTitle.Text = "Indoor Air Quality";
                                        break;
                                    case 7:
                                        // CO2
                                        AirQualityMeasureUnit.Text = "ppm";
                                        AirQualityTitle.Text = "CO2";
                                        break;
                                    case 8:
                                        // tVOC
                                        AirQualityMeasureUnit.Text = "ppb";
                                        AirQualityTitle.Text = "VOC";
                                        break;
                                    case 9:
                                        // CO
                                        AirQualityMeasureUnit.Text = "ppm";
                                        AirQualityTitle.Text = "CO";
                                        break;
                                    default:
                                        break;
                                }
                                if (selector != 6)
                                {
                                    AirQualityImage.IsVisible = false;
                                    IndicatorSphere.IsVisible = false;
                                }
                                else
                                {
                                    AirQualityImage.IsVisible = true;
                                    IndicatorSphere.IsVisible = true;
                                }
                            }
                            else if (counter == 3)
                            {
                                // Rounded to one decimal, so 21.46 shows as 21.5'C; humidity below
                                // is shown unrounded.
                                double temp = Math.Round(Support.m_ListSensors[i].m_Values[l], 1);
                                TemperatureText.Text = temp + "'C";
                            }
                            else if (counter == 5)
                            {
                                // Humidity
                                HumidityText.Text = Support.m_ListSensors[i].m_Values[l] + "%";
                            }
                            else
                            {
                                // Here counter is never the selector, 3 or 5, so in effect only
                                // index 6 is held back: it is listed only when it is not already
                                // in the large display.
                                if (counter != 3 && counter != 5 && counter != 6)
                                {
                                    _GUI.SetValues(StationText.Text, counter, Support.m_ListSensors[i].m_Values[l], 0);
                                    m_GUI.Add(_GUI);
                                }

                                else if(counter ==6)
                                {
                                    if (selector != 6)
                                    {
                                        _GUI.SetValues(StationText.Text, counter, Support.m_ListSensors[i].m_Values[l], 0);
                                        m_GUI.Add(_GUI);
                                    }
                                }
                            }

                            counter++;
                        }
                }
                else
                    DisplayAlert("Errore", "Non ci sono dati disponibili", "OK");
            else
                DisplayAlert("Errore", "Non ci sono dati disponibili", "OK");
            // The readings are cleared once read, so the next Update shows only fresh ones.
            if (Support.m_ListSensors != null)
                Support.m_ListSensors.Clear();
            return m_GUI;
        }
        /// <summary>
        /// Fills a closed shape whose top edge is a smoothed zigzag: the path starts at (0,10) and
        /// drops to (0,200), the spline adds a line up to (0,0) and curves through the points, then
        /// the outline runs to (1000,200) and back along y=200.
        /// </summary>
        void OnPaintingDetailed(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                // the the canvas and properties
                var surface = e.Surface;
                var canvas = surface.Canvas;

                // Clearing to transparent keeps the previous frame from showing beneath the new
                // shape.
                canvas.Clear(SKColors.Transparent);

                Random rand = new Random();
                
                // draw a simple line
                var paint = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Fill,
                    StrokeWidth = 5
                };
                Xamarin.Forms.Color PrimaryColor = Xamarin.Forms.Color.FromHex("#49a3ff");
                Xamarin.Forms.Color PrimaryDarkColor = Xamarin.Forms.Color.FromHex("#ae00ff");
                var colors = new[] { PrimaryDarkColor.ToSKColor(), PrimaryColor.ToSKColor() };
                // The gradient is vertical from y=-50 to y=250; Clamp holds the end colours
                // outside that span, so the shape, between y=0 and y=200, covers the ramp from one
                // sixth to five sixths.
                var start = new SKPoint(300 , -50);
                var end = new SKPoint(300, 250);
                paint.Shader= SKShader.CreateLinearGradient(start, end, colors, null, SKShaderTileMode.Clamp);

                var path = new SKPath();
                path.MoveTo(0, 10);
                path.LineTo(0, 200);

                float add = 0.0f;
                Points.Reverse();
                // Points sit 28 units apart from x=0 to x=672, even indices at y=0 and odd ones at
                // y=100, so the last point, index 24, is (672,0).
                for (int i = 0; i < 25; i++)
                {
                    SKPoint point = new SKPoint();
                    point.X = add;
                    if(i % 2 == 0)
                        point.Y = 0;
                    else 
                        point.Y = 100;
                    collection[i] = point;
                    add += 28f;
                }
                // The path is not null, so CreateSpline joins the first point with a straight line
                // instead of starting a new figure.
                CreateSpline(path, collection);
                path.LineTo(1000, 200);
                path.LineTo(0f, 200);

                canvas.DrawPath(path, paint);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Draws a curve through every point that is continuous in slope and curvature, solving x
        /// and y separately with the point index as the curve parameter. A null path gets a new one
        /// starting at the first point; otherwise a line is drawn to it. One point adds nothing
        /// more and two add a straight line, because the solver needs at least three.
        /// </summary>
        public static SKPath CreateSpline(SKPath AppendTo, params SKPoint[] Points)
        {
            int i;
            int NumPoints = Points.Length;
            if (NumPoints == 0) throw new ArgumentException("No points provided.", "Points");

            if (AppendTo == null)
            {
                AppendTo = new SKPath();
                AppendTo.MoveTo(Points[0]);
            }
            else AppendTo.LineTo(Points[0]);

            if (NumPoints == 1) return AppendTo;
            if (NumPoints == 2)
            {
                AppendTo.LineTo(Points[1]);
                return AppendTo;
            }

            /// Get the coefficients for the x coordinates of the Bezier control points. 
            double[] A, B, P = new double[NumPoints];
            // P is filled with x, solved, then overwritten with y; the solver only reads its
            // input, so A and B keep the x results.
            for (i = 0; i < NumPoints; i++) P[i] = Points[i].X;
            GetCubicBezierCoefficients(P, out A, out B);

            /// Get the coefficients for the y coordinates of the Bezier control points. 
            for (i = 0; i < NumPoints; i++) P[i] = Points[i].Y;

            double[] X, Y;
            GetCubicBezierCoefficients(P, out X, out Y);

            /// Add the points to the output collection. 
            for (i = 0; i < NumPoints - 1; i++)
            {
                // Segment i ends on point i+1 with control points (A[i], X[i]) and (B[i], Y[i]); A
                // and B hold x coordinates, X and Y hold y coordinates.
                AppendTo.CubicTo((float)A[i], (float)X[i], (float)B[i], (float)Y[i], Points[i + 1].X, Points[i + 1].Y);
            }

            return AppendTo;
        }


        /// <summary>Derives the cubic Beziér coefficients for each interval in an array of points.</summary>
        /// <param name="V">An array of coordinates.</param>
        /// <param name="A">When the method completes, holds the "A" coefficients (first control point) for each interval.</param>
        /// <param name="B">When the method completes, holds the "B" coefficients (second control point) for each interval.</param>
        public static void GetCubicBezierCoefficients(double[] V, out double[] A, out double[] B)
        {
            // With n = V.Length - 1 segments there are 2n unknowns, A0, B0, A1, B1 and so on; at
            // least three values (two segments) are needed so the loop and the last block each
            // have rows in C.
            int NumPoints = V.Length - 1, NumPoints2 = NumPoints << 1;
            int i = 0, l = 0;

            // first, second and third row of the current block of the tridiagonal system
            double a1, b1, r1, a2, b2, r2, a3, b3, c3, d3, r3, denominator, factor;

            // Rows are stored already reduced: even rows mean A_i + C0·B_i = C2, odd rows mean B_i
            // + C1·A_(i+1) = C2, with column 0 holding the unit diagonal there.
            double[,] C = new double[NumPoints2, 3];

            A = new double[NumPoints];
            B = new double[NumPoints];

            // Start condition 2·A0 − B0 = V0, which makes the curvature zero at the first point.
            a1 = 2.0;
            b1 = -1.0;
            r1 = V[l++];
            // Slope continuity at the next point: B_i + A_(i+1) = 2·V_(i+1).
            a2 = 1.0;
            b2 = 1.0;
            r2 = 2.0 * V[l++];
            // Curvature continuity there: A_i − 2·B_i + 2·A_(i+1) − B_(i+1) = 0.
            a3 = 1.0;
            b3 = -2.0;
            c3 = 2.0;
            d3 = -1.0;
            r3 = 0.0;

            while (true)
            {
                // Normalises the first row to A_i + b1·B_i = r1.
                denominator = 1.0 / a1;
                a1 = 1.0;
                b1 *= denominator;
                r1 *= denominator;

                // Subtracting it removes A_i from the third row; the second row then removes B_i,
                // leaving c3·A_(i+1) + d3·B_(i+1) = r3 as the next block's first row.
                a3 -= a1;
                b3 -= b1;
                r3 -= r1;
                if (b3 != 0.0)
                {
                    c3 -= b3 * b2;
                    r3 -= b3 * r2;
                    b3 = 0.0;
                }

                C[i, 0] = b1;
                C[i, 1] = 0.0;
                C[i, 2] = r1;
                i++;
                C[i, 0] = a2;
                C[i, 1] = b2;
                C[i, 2] = r2;
                i++;

                // Stops when only the two rows for A_(n-1) and B_(n-1) remain, so the loop runs
                // n-1 times.
                if (i >= NumPoints2 - 2)
                    break;

                a1 = c3;
                b1 = d3;
                r1 = r3;
                a2 = 1.0;
                b2 = 1.0;
                r2 = 2.0 * V[l++];
                a3 = 1.0;
                b3 = -2.0;
                c3 = 2.0;
                d3 = -1.0;
                r3 = 0.0;
            }

            // last block
            a1 = c3;
            b1 = d3;
            r1 = r3;
            // End condition −A_(n-1) + 2·B_(n-1) = V_n gives zero curvature at the last point; a2
            // holds only the B coefficient because adding the normalised row A + b1·B = r1 cancels
            // the implied −A.
            a2 = 2.0;
            b2 = 0.0;
            r2 = V[l++];
            denominator = 1.0 / a1;
            a1 = 1.0;
            b1 *= denominator;
            r1 *= denominator;
            a2 += b1;
            r2 += r1;
            // B_(n-1) is now solved outright; a2 is set to 1 to mark the row as solved.
            r2 /= a2;
            a2 = 1.0;

            C[i, 0] = b1;
            C[i, 1] = 0.0;
            C[i, 2] = r1;
            i++;
            C[i, 0] = a2;
            C[i, 1] = b2;
            C[i, 2] = r2;
            i++;

            // l was left at n+1 after reading V[n]; stepping back to n makes the first B[--l]
            // write B[n-1].
            l--;

            // back substitution
            while (i > 0)
            {
                i--;
                // The last row has no later unknown to substitute, so its value is taken as is.
                if (i < NumPoints2 - 1)
                {
                    // Odd row: subtracts A_(i+1), solved in the row below, to leave B_i.
                    factor = C[i, 1];
                    if (factor != 0.0)
                    {
                        C[i, 1] = 0.0;
                        C[i, 2] -= factor * C[i + 1, 2];
                    }
                }

                /// This sets the values based on the coefficients calculated above. 
                B[--l] = C[i, 2];
                i--;
                // Even row: subtracts B_i, just solved, to leave A_i.
                factor = C[i, 0];
                if (factor != 0.0)
                {
                    C[i, 0] = 0.0;
                    C[i, 2] -= factor * C[i + 1, 2];
                }
                // For V = 0, 1, 0 this yields A = {0.5, 1} and B = {1, 0.5}, so both control
                // points beside the middle point sit at 1 and the curve is flat at its peak.
                A[l] = C[i, 2];
            }
        }

    }
}
