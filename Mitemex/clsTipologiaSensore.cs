/*
 * Lists the sensor type codes; SelezionaTipo compares cls_Sensor.m_Type against these values cast
 * to int.
 */
namespace Mitemex
{
    public class clsTipologiaSensore
    {
        public enum enTipologiaSensore
        {
            None = 0,
            Fonometro = 1,
            Luxmetro_e_Raggi_UV = 2,
            Temperatura_Umidita_Pressione = 4,
            Equivalent_CO2_Total_VOC_Air_Quality = 5,
            CO_Monossido_di_Carbonio = 6,
            Temperatura_Umidita_Pressione_iAQ = 7,
            PM2_5_PM10 = 8,
            Test_Periferico_LORA = 255
        }

    }


}
