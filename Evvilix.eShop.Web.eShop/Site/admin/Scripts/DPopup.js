// Dialog popups of the admin: a page in an iframe in a box over the current page (CreatePopupIFrame), a yes/no
// question (CreatePopupConfirm) and a text box (CreatePopupTextarea). The page inside an iframe popup closes it
// with ActionCancel(id) (Scripts/Popup.js), which calls CloseDPopUp(id) here.
function CreateDPopUp(id, title, width, height) {
    CloseDPopUp(id);
    var box = document.createElement('div');
    box.id = id;
    box.className = 'DPopup';
    // The box stays inside the window (a page in a frame opens its popups in that frame, where the popup's page
    // finds the fields it fills through parent.document).
    width = Math.min(width || 400, window.innerWidth - 20);
    box.style.cssText = 'position:fixed;left:5px;top:5px;z-index:1000;background:#fff;border:1px solid #666;padding:4px;'
        + 'width:' + width + 'px;';
    var bar = document.createElement('div');
    bar.className = 'DPopupTitle';
    bar.style.cssText = 'font-weight:bold;padding:2px;background:#ddd;';
    bar.appendChild(document.createTextNode(title || ''));
    var close = document.createElement('a');
    close.href = 'javascript:CloseDPopUp(\'' + id + '\');';
    close.style.cssText = 'float:right;';
    close.appendChild(document.createTextNode('X'));
    bar.appendChild(close);
    box.appendChild(bar);
    document.body.appendChild(box);
    return box;
}
function CreatePopupIFrame(id, title, url, width, height) {
    var box = CreateDPopUp(id, title, width, height);
    var frame = document.createElement('iframe');
    frame.id = frame.name = id + '_frame';
    frame.src = url;
    frame.style.cssText = 'border:0;width:100%;height:' + Math.min(height || 300, window.innerHeight - 50) + 'px;';
    box.appendChild(frame);
}
function CreatePopupConfirm(id, title, text, yesScript, noScript) {
    var box = CreateDPopUp(id, title, 320, 120);
    var p = document.createElement('p');
    p.appendChild(document.createTextNode(text));
    box.appendChild(p);
    var yes = document.createElement('button');
    yes.type = 'button';
    yes.id = id + '_yes';
    yes.appendChild(document.createTextNode('Yes'));
    yes.onclick = function () { eval(yesScript); };
    var no = document.createElement('button');
    no.type = 'button';
    no.id = id + '_no';
    no.appendChild(document.createTextNode('No'));
    no.onclick = function () { eval(noScript); };
    box.appendChild(yes);
    box.appendChild(no);
}
function CreatePopupTextarea(id, title, elementId) {
    var element = document.getElementById(elementId);
    var box = CreateDPopUp(id, title, 500, 300);
    var text = document.createElement('textarea');
    text.id = id + '_text';
    text.style.cssText = 'width:98%;height:240px;';
    text.value = element ? element.value : '';
    box.appendChild(text);
    var ok = document.createElement('button');
    ok.type = 'button';
    ok.appendChild(document.createTextNode('OK'));
    ok.onclick = function () { if (element) element.value = text.value; CloseDPopUp(id); };
    box.appendChild(ok);
}
function CloseDPopUp(id) {
    var box = document.getElementById(id);
    if (box && box.parentNode)
        box.parentNode.removeChild(box);
}
