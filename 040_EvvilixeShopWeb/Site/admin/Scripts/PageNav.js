// The admin's page navigation (admin.aspx, the wizards, the first-page pages and the admin controls they load):
// the hidden fields Page_Action and Page_ActionData of the page's form PageNav, help links and new windows.
function PageNavForm() {
    return document.getElementById('PageNav') || document.forms[0];
}
function PageNavSet(id, value) {
    var element = document.getElementById(id);
    if (!element) {
        element = document.createElement('input');
        element.type = 'hidden';
        element.id = element.name = id;
        PageNavForm().appendChild(element);
    }
    element.value = value;
}
function PageNavigate(action, data) {
    PageNavSet('Page_Action', action);
    if (data !== undefined && data !== null)
        PageNavSet('Page_ActionData', data);
    PageNavForm().submit();
}
function PageNavBack() { PageNavigate('Back'); }
function PageNavNext() { PageNavigate('Next'); }
function PageNavFinish() { PageNavigate('Finish'); }
function PageNavCancel() { PageNavigate('Cancel'); }
function PageNavOK() { PageNavigate('OK'); }
function PageNavClose() {
    if (window.opener) {
        window.opener.focus();
        window.close();
    } else {
        window.location.href = 'admin.aspx';
    }
}
function OpenNewWizard(file) {
    var wizard = window.open(file, 'AdminWizard', 'width=800,height=600,resizable=yes,scrollbars=yes');
    if (!wizard)
        window.location.href = file;
}
function OpenNewWindow(url) {
    if (!window.open(url, '_blank'))
        window.location.href = url;
}
function ToggleInfoPopup(url) {
    if (url)
        OpenNewWindow(url);
}
function ToggleHelpSidebar(url) {
    ToggleInfoPopup(url);
}
// Detail pages shown in the frame SCDetails of a list view (SelectControl, the module tree editor).
function navigateDetails(url) {
    var frame = document.getElementById('SCDetails') || document.getElementById('DetailsFrame');
    if (frame)
        frame.src = url;
    else
        window.location.href = url;
}
