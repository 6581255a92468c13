// Shared by the pages: the "misatro" host object and how a scan run is shown.
var misatro = chrome.webview.hostObjects.misatro;

function $(id) { return document.getElementById(id); }

async function showInfo() {
    var info = JSON.parse(await misatro.GetInfo());
    document.title = $('name').textContent = info.name;
    $('version').textContent = 'Version ' + info.version;
}

function showRun(run) {
    $('status').textContent = run.state + ': ' + run.scanned + ' scanned, ' + run.skipped + ' skipped (clean, unchanged)' + (run.error ? '. ' + run.error : '');
    var list = $('findings');
    list.textContent = '';
    run.findings.forEach(function (f) {
        list.appendChild(document.createElement('li')).textContent = f.verdict + ': ' + f.path;
    });
}
