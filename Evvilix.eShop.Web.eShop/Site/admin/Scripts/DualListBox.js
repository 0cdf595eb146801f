// Dual list boxes of the admin (BuildControl.DualListBox): <id>_LItems (available) and <id>_RItems (chosen), whose
// option values are kept ';'-separated in the hidden fields <id>_LValues and <id>_RValues that the form posts.
function DLB_List(id, side) { return document.getElementById(id + '_' + side + 'Items'); }
function DLB_Store(id) {
    var sides = ['L', 'R'];
    for (var s = 0; s < sides.length; s++) {
        var list = DLB_List(id, sides[s]), values = [];
        for (var i = 0; list && i < list.options.length; i++)
            values.push(list.options[i].value);
        var hidden = document.getElementById(id + '_' + sides[s] + 'Values');
        if (hidden)
            hidden.value = values.join(';');
    }
}
function DLB_Move(id, from, to, all) {
    var source = DLB_List(id, from), target = DLB_List(id, to);
    if (!source || !target)
        return;
    for (var i = 0; i < source.options.length; i++) {
        var option = source.options[i];
        if (all || option.selected) {
            source.remove(i--);
            option.selected = false;
            target.appendChild(option);
        }
    }
    DLB_Store(id);
}
function DLB_Add(id) { DLB_Move(id, 'L', 'R', false); }
function DLB_AddAll(id) { DLB_Move(id, 'L', 'R', true); }
function DLB_Remove(id) { DLB_Move(id, 'R', 'L', false); }
function DLB_RemoveAll(id) { DLB_Move(id, 'R', 'L', true); }
function DLB_Shift(id, step) {
    var list = DLB_List(id, 'R');
    if (!list || list.selectedIndex < 0)
        return;
    var i = list.selectedIndex, j = i + step;
    if (j < 0 || j >= list.options.length)
        return;
    var option = list.options[i];
    list.remove(i);
    list.add(option, j < list.options.length ? list.options[j] : null);
    list.selectedIndex = j;
    DLB_Store(id);
}
function DLB_RMoveUp(id) { DLB_Shift(id, -1); }
function DLB_RMoveDown(id) { DLB_Shift(id, 1); }
function DLB_SetDisabled(id, disabled) {
    var frame = document.getElementById(id + '_Frame');
    var elements = frame ? frame.querySelectorAll('select,input,button') : [];
    for (var i = 0; i < elements.length; i++)
        elements[i].disabled = disabled;
}
function DLB_Enable(id) { DLB_SetDisabled(id, false); }
function DLB_Disable(id) { DLB_SetDisabled(id, true); }
