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
