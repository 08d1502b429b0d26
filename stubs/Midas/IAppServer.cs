// Sustituto: en la instalación real esta interfaz MIDAS viene de la biblioteca de tipos del
// cliente de escritorio, que aquí no existe. Sólo declara los siete miembros AS_* que
// KGnAppla implementa, con sus mismas firmas.
namespace Midas
{
    /// <summary>
    /// Interfaz MIDAS del proveedor de datos que el cliente de escritorio llama sobre KGnAppla.
    /// </summary>
    public interface IAppServer
    {
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData);

        object AS_DataRequest(string ProviderName, object Data);

        object AS_GetProviderNames();

        object AS_GetParams(string ProviderName, ref object OwnerData);

        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
    }
}
