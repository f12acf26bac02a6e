// Stand-in for the BI service's browser library: window.powerbi.embed(element, config) frames the report page of
// the embed address with the token, the first filter and the filter-pane flag, and records them on the element.
window.powerbi = {
    embed: function (element, config) {
        const url = new URL(config.embedUrl, document.baseURI);
        url.searchParams.set('token', config.accessToken || '');
        const filter = (config.filters || [])[0];
        if (filter) {
            url.searchParams.set('table', filter.target.table);
            url.searchParams.set('column', filter.target.column);
            url.searchParams.set('value', filter.values[0]);
        }
        url.searchParams.set('filterPane', !!(config.settings && config.settings.filterPaneEnabled));
        element.dataset.reportId = config.id;
        element.dataset.filter = filter ? `${filter.target.table}.${filter.target.column}=${filter.values[0]}` : '';
        element.innerHTML = '';
        const frame = document.createElement('iframe');
        frame.src = url.toString();
        frame.title = 'Report';
        frame.style.cssText = 'width:100%;height:100%;border:0';
        element.appendChild(frame);
    }
};
