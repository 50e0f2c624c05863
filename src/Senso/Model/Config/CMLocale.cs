using System;

namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// One text in every language; an empty language is left out.
    /// </summary>
    [Serializable]
    public class CMLocale
    {
        public string Id;
        public string En;
        public string Es;
        public string Fr;
        public string De;
        public string It;
        public string Tr;
        public string Ru;
        public string Pt;
        public string Ko;
        public string Ja;
        public string ZhSi;
        public string ZhTr;
    }
}
