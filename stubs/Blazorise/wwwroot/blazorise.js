// Stands in for the Blazorise library's chart script: draws the charts of Blazorise.Charts with
// Chart.js 4 (the page loads it first; it defines the global Chart).
window.blazorise = {
    chart: {
        // config: the whole Chart.js configuration as JSON ({ type, data, options }).
        update(canvas, config) {
            const c = JSON.parse(config), chart = Chart.getChart(canvas);
            if (chart && chart.config.type === c.type) {
                chart.data = c.data;
                chart.options = c.options;
                chart.update();
            } else {
                chart?.destroy();
                new Chart(canvas, c);
            }
        },
        destroy(canvas) {
            Chart.getChart(canvas)?.destroy();
        }
    }
};
