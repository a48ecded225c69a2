/*
 * Chooses which chart types a chart offers, and which one it starts on, from its parameters. A
 * non-empty Series list gives bar, stacked bar and line, starting on bar. Otherwise non-empty data
 * gives pie and donut, starting on pie. Each parameter update rebuilds the list and resets the
 * choice.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace BELVIRIA.Shared.Base.Shared.MyComponents
{
    public partial class MyChartComponent : ComponentBase
    {
        [Parameter]
        public List<ChartSeries> Series { get; set; }
        [Parameter]
        public double[] data { get; set; }

        [Parameter]
        public string[] labels { get; set; }

        /// <summary>
        /// Set once per instance as "chart" plus 32 hex digits, so each instance gets a different
        /// value.
        /// </summary>
        string uniquId = "chart" + Guid.NewGuid().ToString("N");


        List<ChartType> chartTypes = new List<ChartType>();

        ChartType chartType;



        protected override void OnParametersSet()
        {
            // Series wins when both are set, and data is then ignored.
            if (this.Series != null && this.Series.Count() > 0)
            {
                this.chartTypes = new List<ChartType>();
                this.chartTypes.Add(ChartType.Bar);
                this.chartTypes.Add(ChartType.StackedBar);
                this.chartTypes.Add(ChartType.Line);
                this.chartType = ChartType.Bar;

            }
            else
            {
                // With neither non-empty, the earlier chartTypes and chartType stay unchanged.
                if (this.data != null && this.data.Count() > 0)
                {
                    this.chartTypes = new List<ChartType>();
                    this.chartTypes.Add(ChartType.Pie);
                    this.chartTypes.Add(ChartType.Donut);
                    this.chartType = ChartType.Pie;

                }

            }
        }




    }
}
