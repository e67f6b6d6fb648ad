// Posts a form's fields to its handler with the "action" header taken from the submit button's
// accesskey (Create when absent), and shows the handler's answer in #message.
function postForm(formId, handler, done) {
    var form = document.getElementById(formId);
    form.onsubmit = function (e) {
        e.preventDefault();
        var button = form.querySelector('[type=submit]');
        post(handler, button.getAttribute('accesskey') || 'Create', new FormData(form), done);
    };
}

// Posts fields to a handler with the given action and shows its answer in #message.
function post(handler, action, fields, done) {
    fetch(handler, { method: 'POST', headers: { action: action }, body: new URLSearchParams(fields), credentials: 'same-origin' })
        .then(function (r) { return r.text(); })
        .then(function (text) {
            document.getElementById('message').textContent = text;
            if (done) done(text);
        });
}

// Turns the lines of District.GetTreeView() ("id,parent,name" districts, "Sid,district,name"
// stations, "Rid,Sstation,name" sensors) into nested lists; item(kind, id, name) gives each
// node's content.
function buildTree(text, containerId, item) {
    var nodes = {}, roots = [];
    text.split('\n').forEach(function (line) {
        var parts = line.split(',');
        if (parts.length < 3) return;
        var id = /^[SR]/.test(parts[0]) ? parts[0] : 'D' + parts[0];
        var parent = /^S/.test(parts[1]) ? parts[1] : 'D' + parts[1];
        var kind = id.charAt(0);
        var li = document.createElement('li');
        li.innerHTML = item(kind, id.substring(1), parts.slice(2).join(','));
        nodes[id] = li;
        if (nodes[parent]) {
            var ul = nodes[parent].querySelector(':scope > ul') || nodes[parent].appendChild(document.createElement('ul'));
            ul.appendChild(li);
        } else {
            roots.push(li);
        }
    });
    var container = document.getElementById(containerId);
    roots.forEach(function (li) { container.appendChild(li); });
}

// Shows the sensors of the tree as checkboxes; queue(containerId) gives the checked sensor ids.
function sensorTree(text, containerId) {
    buildTree(text, containerId, function (kind, id, name) {
        return kind == 'R' ? '<label><input type="checkbox" class="sensor" value="' + id + '" />' + name + '</label>' : name;
    });
}

function queue(containerId) {
    return Array.prototype.map.call(document.querySelectorAll('#' + containerId + ' input.sensor:checked'), function (c) { return c.value; }).join(',');
}

// Receives the hub's broadcasts from /signalr: handlers[method](arguments...).
function listen(handlers) {
    var source = new EventSource('/signalr');
    source.onmessage = function (e) {
        var call = JSON.parse(e.data);
        if (handlers[call.M]) handlers[call.M].apply(null, call.A);
    };
}

// Fills the span after each th[accesskey=channel] of a station's block with the packet's last value.
function showPacket(json, block) {
    var packet = JSON.parse(json);
    var station = block(packet.StationSN);
    if (!station) return;
    Object.keys(packet.Data).forEach(function (channel) {
        var th = station.querySelector('th[accesskey="' + channel + '"]');
        var values = packet.Data[channel];
        if (th) th.parentNode.querySelector('span').textContent = values[values.length - 1];
    });
}

// Shows the alarms of a broadcastAlarm: [name, limit, value] rows; the name comes HTML-encoded.
function showAlarms(json) {
    var list = document.getElementById('alarms');
    JSON.parse(json).forEach(function (a) {
        var li = document.createElement('li');
        li.innerHTML = new Date().toLocaleTimeString() + ' ' + a[0] + ' 限值 ' + a[1] + ' 测量值 ' + a[2];
        list.insertBefore(li, list.firstChild);
    });
}

// Puts a link in a shown #downloadify that saves the page's report table as an .xls named after the page.
function downloadify() {
    var div = document.getElementById('downloadify'), table = document.querySelector('table.listview');
    if (!div || !table) return;
    var link = div.appendChild(document.createElement('a'));
    link.textContent = '下载报表';
    link.download = document.title + '.xls';
    link.href = URL.createObjectURL(new Blob(['<html><head><meta charset="utf-8" /></head><body>' + table.outerHTML + '</body></html>'], { type: 'application/vnd.ms-excel' }));
}
