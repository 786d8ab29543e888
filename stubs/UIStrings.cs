// Stand-in for the program's hidden user-interface strings: the real texts are not in this
// repository and are not decoded. Each member returns its own name.
global using UIStrings = FakeCapacityRWChecker.WpfMock.UIStrings;

namespace FakeCapacityRWChecker.WpfMock.UIStrings
{
    public static class cc
    {
        public static string ajo => nameof(ajo);
        public static string ajp => nameof(ajp);
        public static string ajq => nameof(ajq);
        public static string ajr => nameof(ajr);
        public static string ajs => nameof(ajs);
        public static string ajt => nameof(ajt);
        public static string aju => nameof(aju);
        public static string ajv => nameof(ajv);
        public static string ajw => nameof(ajw);
    }

    public static class cf
    {
        public static string aku => nameof(aku);
        public static string akv => nameof(akv);
        public static string akw => nameof(akw);
        public static string akx => nameof(akx);
        public static string aky => nameof(aky);
        public static string akz => nameof(akz);
        public static string ala => nameof(ala);
        public static string alb => nameof(alb);
        public static string alc => nameof(alc);
        public static string ald => nameof(ald);
        public static string ale => nameof(ale);
        public static string alf => nameof(alf);
        public static string alg => nameof(alg);
        public static string alh => nameof(alh);
        public static string ali => nameof(ali);
    }

    public static class cj
    {
        public static string amv => nameof(amv);
        public static string amw => nameof(amw);
        public static string amx => nameof(amx);
        public static string amy => nameof(amy);
        public static string amz => nameof(amz);
        public static string ana => nameof(ana);
        public static string anb => nameof(anb);
        public static string anc => nameof(anc);
        public static string ane => nameof(ane);
    }

    public static class UiText
    {
        public static string AvailableTitle => nameof(AvailableTitle);
        public static string CapacityLabel => nameof(CapacityLabel);
        public static string CloseButton => nameof(CloseButton);
        public static string CloseButtonTag => nameof(CloseButtonTag);
        public static string CopyButton => nameof(CopyButton);
        public static string DateLabel => nameof(DateLabel);
        public static string ElapsedLabel => nameof(ElapsedLabel);
        public static string FooterText => nameof(FooterText);
        public static string ModelLabel => nameof(ModelLabel);
        public static string NoteLabel => nameof(NoteLabel);
        public static string ProgressDetailText => nameof(ProgressDetailText);
        public static string ResultLabel => nameof(ResultLabel);
        public static string SaveButton => nameof(SaveButton);
        public static string SerialLabel => nameof(SerialLabel);
        public static string StartLabel => nameof(StartLabel);
        public static string TotalTitle => nameof(TotalTitle);
        public static string UsageLabel => nameof(UsageLabel);
    }

    public static class ListLabels
    {
        public static string app => nameof(app);
        public static string apq => nameof(apq);
        public static string apr => nameof(apr);
        public static string aps => nameof(aps);
        public static string apt => nameof(apt);
        public static string apu => nameof(apu);
        public static string apv => nameof(apv);
        public static string apw => nameof(apw);
        public static string apx => nameof(apx);
        public static string apy => nameof(apy);
        public static string apz => nameof(apz);
        public static string aqa => nameof(aqa);
        public static string aqc => nameof(aqc);
        public static string aqd => nameof(aqd);
        public static string aqe => nameof(aqe);
        public static string aqf => nameof(aqf);
        public static string aqg => nameof(aqg);
        public static string aqh => nameof(aqh);
        public static string aqi => nameof(aqi);
    }

    public static class DetailLabels
    {
        public static class cn
        {
            public static string aof => nameof(aof);
            public static string aog => nameof(aog);
            public static string aoh => nameof(aoh);
            public static string aoi => nameof(aoi);
            public static string aoj => nameof(aoj);
            public static string aok => nameof(aok);
            public static string aol => nameof(aol);
            public static string aom => nameof(aom);
            public static string aon => nameof(aon);
            public static string aoo => nameof(aoo);
            public static string aop => nameof(aop);
        }

        public static class llIiIliIllIi
        {
            public static string aoq => nameof(aoq);
            public static string aor => nameof(aor);
            public static string aos => nameof(aos);
            public static string aot => nameof(aot);
            public static string aou => nameof(aou);
            public static string aov => nameof(aov);
            public static string aow => nameof(aow);
            public static string aox => nameof(aox);
            public static string aoy => nameof(aoy);
            public static string aoz => nameof(aoz);
            public static string apa => nameof(apa);
            public static string apc => nameof(apc);
            public static string apd => nameof(apd);
        }
    }
}
