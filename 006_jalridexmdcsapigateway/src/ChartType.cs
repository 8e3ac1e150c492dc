/*
 * Chart time ranges with fixed values from 0 (LastWeek) to 5 (LastYear).
 */
namespace jalridex.mdcs.api.gateway
{
    public enum ChartType
    {
        LastWeek=0,
        LastMonth=1,
        LastTwoMonths=2,
        LastThreeMonths=3,
        LastSixMonths=4,
        LastYear =5,
    }
}
