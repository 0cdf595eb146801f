/* Spellchecker plug-in: on a search result page (?q=...) asks /spellchecker for a correction of the
   query and, when a word was corrected, shows "Did you mean" with a link to the corrected search. */
(function () {
    var match = /[?&]q=([^&#]*)/.exec(window.location.search);
    if (!match) return;
    var query = decodeURIComponent(match[1].replace(/\+/g, ' '));
    if (!query) return;
    var root = (document.querySelector('base') || {}).href || '/';
    var xhr = new XMLHttpRequest();
    xhr.open('GET', root.replace(/\/?$/, '/') + 'spellchecker?query=' + encodeURIComponent(query));
    xhr.onload = function () {
        if (xhr.status !== 200) return;
        var result = JSON.parse(xhr.responseText);
        if (!result.changed) return;
        var link = document.createElement('a');
        link.href = window.location.pathname + '?q=' + encodeURIComponent(result.correctedQuery);
        link.textContent = result.correctedQuery;
        var box = document.createElement('div');
        box.className = 'spellcheck-suggestion';
        box.appendChild(document.createTextNode('Did you mean: '));
        box.appendChild(link);
        var target = document.querySelector('main, form, body');
        target.insertBefore(box, target.firstChild);
    };
    xhr.send();
})();
