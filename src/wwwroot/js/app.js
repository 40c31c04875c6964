// Functions the components call through JS interop.
window.BridatecApp = {
    // Wires the sidebar toggles of the shell.
    init: function () {
        document.querySelectorAll('.sidebar-mobile-main-toggle, .sidebar-main-toggle').forEach(function (button) {
            if (button.dataset.bound) return;
            button.dataset.bound = '1';
            button.addEventListener('click', function () {
                document.querySelector('.sidebar-main')?.classList.toggle('sidebar-collapsed');
            });
        });
    }
};

// Starts the onboarding tour of the shell; there are no tour steps, so it shows nothing.
window.Onboarding = { init: function () { } };

window.expandSidebar = function () {
    document.querySelector('.sidebar-main')?.classList.remove('sidebar-collapsed');
};

// Covers an element, or the whole page when no id is given, while work is in progress.
window.BlockUI = {
    block: function (elementId) {
        var target = elementId ? document.getElementById(elementId) : document.body;
        if (!target || target.querySelector(':scope > .blockui-overlay')) return;
        var overlay = document.createElement('div');
        overlay.className = 'blockui-overlay' + (elementId ? '' : ' blockui-page');
        overlay.innerHTML = '<div class="spinner-border text-primary" role="status"></div>';
        target.classList.add('blockui-target');
        target.appendChild(overlay);
    },
    unblock: function (elementId) {
        var target = elementId ? document.getElementById(elementId) : document.body;
        if (!target) return;
        target.querySelectorAll(':scope > .blockui-overlay').forEach(function (o) { o.remove(); });
        target.classList.remove('blockui-target');
    }
};

// An element that hosts a code editor counts once the editor has been created in it, which
// happens just after the element is rendered: the answer waits for it, up to three seconds.
window.checkIsElementExists = function (id) {
    var ready = function () {
        var element = document.getElementById(id);
        return element !== null && (!element.classList.contains('monaco-editor-container') || element.querySelector('.monaco-editor') !== null);
    };
    if (document.getElementById(id) === null) return false;
    return new Promise(function (resolve) {
        var tries = 0;
        (function check() {
            if (ready()) resolve(true);
            else if (++tries > 60) resolve(false);
            else setTimeout(check, 50);
        })();
    });
};

window.formatSql = function (sql) {
    try {
        return sqlFormatter.format(sql || '');
    } catch (e) {
        return sql;
    }
};

window.gotoAnchor = function (anchor) {
    if (anchor) document.getElementById(anchor)?.scrollIntoView();
    else window.scrollTo(0, 0);
};

// The AI chat's waiting messages, by the seconds after which they are shown ("030", "060", "120").
var askToAiWaitingMsgs = {};

window.loadAskToAiWaitingMsgs = function (key, url) {
    fetch(url).then(function (r) { return r.ok ? r.json() : []; })
        .then(function (messages) { askToAiWaitingMsgs[key] = messages; })
        .catch(function () { askToAiWaitingMsgs[key] = []; });
};

// Rotates the waiting messages into #aiWaitingMsg and returns the interval id.
window.sendMsgToAi = function () {
    var started = Date.now();
    var index = 0;
    var show = function () {
        var seconds = (Date.now() - started) / 1000;
        var key = seconds < 30 ? '030' : seconds < 60 ? '060' : '120';
        var messages = askToAiWaitingMsgs[key] || [];
        var target = document.getElementById('aiWaitingMsg');
        if (target && messages.length) target.textContent = messages[index++ % messages.length];
    };
    show();
    return window.setInterval(show, 5000);
};

window.stopShowingAiWaitingMsgs = function (intervalId) {
    window.clearInterval(intervalId);
    var target = document.getElementById('aiWaitingMsg');
    if (target) target.textContent = '';
};

var setAiStepState = function (n, done) {
    var bg = document.getElementById('aistepbg' + n);
    var icon = document.getElementById('aistepi' + n);
    if (bg) bg.className = 'bg-' + (done ? 'success' : 'muted') + ' bg-opacity-10 text-' + (done ? 'success' : 'muted') + ' lh-1 rounded-pill p-2';
    if (icon) icon.className = 'ph ' + (done ? 'ph-check' : 'ph-hourglass');
};

window.setAiStep = function (n) { setAiStepState(n, true); };

window.clearAiSteps = function () {
    [3, 4, 5].forEach(function (n) { setAiStepState(n, false); });
};

// Saves base64 content as a file in the browser.
window.downloadFile = function (fileName, contentType, base64) {
    var link = document.createElement('a');
    link.href = 'data:' + contentType + ';base64,' + base64;
    link.download = fileName;
    document.body.appendChild(link);
    link.click();
    link.remove();
};
