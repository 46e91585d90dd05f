/*
 * Holds the fixed GUIDs of the teltaVik shared parameters, and TagManagerModel passes them to
 * Element.get_Parameter(Guid), which finds a parameter by GUID whatever its name.
 */
using System;

namespace teltaVik.Common
{
    /// <summary>
    /// GUIDs der teltaVik Shared Parameter (nicht ändern)
    /// </summary>
    public static class ParameterGuids
    {
        public static readonly Guid E_01_System = new Guid("128019c5-8680-40d0-9744-1ba92777fe43");
        public static readonly Guid E_02_Kennzeichen = new Guid("06932bfc-690c-4479-b808-b3e00499cde2");
        public static readonly Guid E_03_Index = new Guid("b0d694c7-b5c8-46ec-aba8-e42796ab01e6");
        public static readonly Guid E_60_KabelmanagerSysteme = new Guid("5e3a1f07-9c4d-4b2e-8f61-2d7c0a94b3e5");
    }
}
