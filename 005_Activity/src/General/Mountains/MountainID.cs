/*
 * Mountain identifiers numbered 1 to 16 in declaration order, with None as 0 for no mountain.
 */
namespace General.Mountains
{
    public enum MountainID
    {
        None = 0,
        MtWashington = 1,
        MtGalwey = 2,
        MtStHelens = 3,
        MtApo = 4,
        MtHood = 5,
        MtFuji = 6,
        Matterhorn = 7,
        MontBlanc = 8,
        PuncakJaya = 9,
        MtVinson = 10,
        BogdaFeng = 11,
        Citlaltepetl = 12,
        MtElbrus = 13,
        MtKilimanjaro = 14,
        MtLogan = 15,
        Denali = 16
    }
}
