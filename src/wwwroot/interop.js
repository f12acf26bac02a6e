// Functions that SharedUI code imports as a module ("./_content/SharedUI/interop.js").

// Embeds a BI report in the element with id containerId through the BI browser library (window.powerbi).
function embed(containerId, config) {
    const element = document.getElementById(containerId);
    if (!element || !window.powerbi) return;
    window.powerbi.embed(element, config);
}

function reportConfig(reportId, embedUrl, accessToken, filterPaneEnabled) {
    return {
        type: 'report',
        id: reportId,
        embedUrl: embedUrl,
        accessToken: accessToken,
        tokenType: 1, // Embed
        settings: { filterPaneEnabled: !!filterPaneEnabled }
    };
}

export function embedReport(containerId, reportId, embedUrl, accessToken, filterPaneEnabled) {
    embed(containerId, reportConfig(reportId, embedUrl, accessToken, filterPaneEnabled));
}

// As embedReport, showing only the rows where table.column equals filterValue.
export function embedReportFilters(containerId, reportId, embedUrl, accessToken, filterValue, table, column, filterPaneEnabled) {
    const config = reportConfig(reportId, embedUrl, accessToken, filterPaneEnabled);
    config.filters = [{ target: { table: table, column: column }, operator: 'In', values: [filterValue] }];
    embed(containerId, config);
}
