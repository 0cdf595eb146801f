// The pages shown inside an admin popup (Popup.aspx, the pickers, FileUpload, ColorPicker, CommitConfig): save by
// posting the page's form with action=save, close by asking the page that opened the popup (Scripts/DPopup.js).
function PopupForm() {
    return document.getElementById('popupform') || document.forms[0];
}
function ActionSave() {
    var form = PopupForm();
    if (form.elements['action'])
        form.elements['action'].value = 'save';
    form.submit();
}
function ActionCancel(id) {
    var w = window.parent;
    if (w && w !== window && w.CloseDPopUp) {
        w.CloseDPopUp(id);
    } else if (window.opener) {
        window.close();
    }
}
function ActionClose(id) { ActionCancel(id); }
