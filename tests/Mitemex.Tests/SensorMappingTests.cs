/*
 * Passes four sensors through clsCaricamentoSensori.SelezionaTipo and checks the GUI rows it
 * builds: names, formatted values, addresses and location. It also checks that null input gives an
 * empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Mitemex.Tests
{
    public class SensorMappingTests
    {
        /// <summary>
        /// The displayed value is split into formatted spans; joining their text gives the visible
        /// string.
        /// </summary>
        static string Value(cls_DataGUI gui) => string.Concat(gui.m_Value.Spans.Select(s => s.Text));

        [Fact]
        public void SelezionaTipo_MapsEachReadingByTypeAndPosition()
        {
            // Runs FormsPlatform's static constructor once, which prepares the main looper and
            // Forms before any GUI object is created.
            FormsPlatform.Init();
            // The last constructor argument becomes m_Address, which the asserts read back as 3,
            // 4, 5 and 6.
            var sensors = new List<cls_Sensor>
            {
                new cls_Sensor((int)clsTipologiaSensore.enTipologiaSensore.Temperatura_Umidita_Pressione_iAQ, 0, 0, 4, new List<double> { 21.46, 1013, 45, 42 }, 3),
                new cls_Sensor((int)clsTipologiaSensore.enTipologiaSensore.PM2_5_PM10, 0, 0, 2, new List<double> { 10, 20 }, 4),
                new cls_Sensor((int)clsTipologiaSensore.enTipologiaSensore.Luxmetro_e_Raggi_UV, 0, 0, 3, new List<double> { 300, 2, 9 }, 5),
                new cls_Sensor((int)clsTipologiaSensore.enTipologiaSensore.Test_Periferico_LORA, 0, 0, 1, new List<double> { 55 }, 6),
            };

            List<cls_DataGUI> gui = new clsCaricamentoSensori().SelezionaTipo(sensors);

            Assert.Equal(new[] { "Temperature", "Pressure", "Humidity", "Air quality", "Lux", "Uv", "Noise" }, gui.Select(g => g.m_Name));
            // 21.46 is shown to one decimal as 21.5. The PM sensor yields no row, and the third
            // Lux value (9) is not shown.
            Assert.Equal(new[] { "21.5 'C", "1013 mb", "45 %", "42 IAQ", "300 lx", "2 Uv", "55 dB" }, gui.Select(Value));
            Assert.Equal(new[] { 3, 3, 3, 3, 5, 5, 6 }, gui.Select(g => g.m_Address));
            Assert.Equal("External", gui.Last().m_Location);
            Assert.Empty(new clsCaricamentoSensori().SelezionaTipo(null));
        }
    }
}
