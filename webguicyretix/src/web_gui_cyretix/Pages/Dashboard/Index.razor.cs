/*
 * Holds the state of the page component served at the root route: a modal reference, three line
 * charts of double values, the current and previous domain ids, a selection value and several
 * flags.
 */
using Blazorise;
using Blazorise.Charts;
using Blazorise.Snackbar;
using Microsoft.AspNetCore.Components;

namespace web_gui_cyretix.Pages.Dashboard
{
    [Route("/")]


    public partial class Index
    {

        #region Properties

        Modal modalRef;

        public bool inited = false;

        /// <summary>
        /// Both domain ids start at 0, so they are equal until one of them is changed.
        /// </summary>
        int value_domain_id = 0;
        int value_old_domain_id = 0;

        int selectedValue = 0;
        bool wizard = false;
        bool svalue = false;

        /// <summary>
        /// DataSetMapping lists two network entries, while there is one network chart.
        /// </summary>
        public LineChart<double> lineChartProcessor;
        public LineChart<double> lineChartMemory;
        public LineChart<double> lineChartNetwork;

        /// <summary>
        /// Positions of each dataset's colours in backgroundColors and borderColors.
        /// </summary>
        enum DataSetMapping { osprocessor, osmemory, osnetwork_rx, osnetwork_tx }

        private int data_count = 0;


        private bool cancelClose;

        private bool viz_data_ready;

        private bool first_time = false;

        #endregion
    }
}
