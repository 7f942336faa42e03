using System;
using System.Runtime.InteropServices;

namespace KSoLisdoBD
{
    /// <summary>
    /// COM contract for the custom methods. Set_Appserver must be called first so com exists before
    /// any other method runs.
    /// </summary>
    [ComVisible(true)]
    [Guid("9C442271-A8B8-4E44-A444-8F1EDC7358A7")]
    public interface IKSoLisdo
    {
        //ANTES DE LLAMAR AL METODO : Create , MANDA A LLAMAR A ESTE METODO PARA INICIALIZAR EL 
        //OBJETO COM CON LOS VALORES DEL ENDPOINT Y CONTEXTO
        void Set_Appserver(string endpointConfigurationName, string contextoData);

        /// <summary>
        /// Returns the service's login code. InicializaServer treats 1 as failure.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
