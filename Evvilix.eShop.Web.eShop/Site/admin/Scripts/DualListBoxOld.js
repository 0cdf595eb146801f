// The older dual list box (HtmlBuilder.DualListBoxControl): <id>_LeftItems / <id>_RightItems with the hidden
// fields <id>_LeftValues / <id>_RightValues; DualListChange(id, 'Add'|'AddAll'|'Remove'|'RemoveAll'|'MoveUp'|'MoveDown').
function DualListChange(id, change) {
    var left = document.getElementById(id + '_LeftItems'), right = document.getElementById(id + '_RightItems');
    if (!left || !right)
        return;
    function move(source, target, all) {
        for (var i = 0; i < source.options.length; i++) {
            var option = source.options[i];
            if (all || option.selected) {
                source.remove(i--);
                option.selected = false;
                target.appendChild(option);
            }
        }
    }
    function shift(step) {
        var i = right.selectedIndex, j = i + step;
        if (i < 0 || j < 0 || j >= right.options.length)
            return;
        var option = right.options[i];
        right.remove(i);
        right.add(option, j < right.options.length ? right.options[j] : null);
        right.selectedIndex = j;
    }
    switch (change) {
        case 'Add': move(left, right, false); break;
        case 'AddAll': move(left, right, true); break;
        case 'Remove': move(right, left, false); break;
        case 'RemoveAll': move(right, left, true); break;
        case 'MoveUp': shift(-1); break;
        case 'MoveDown': shift(1); break;
    }
    var lists = [[left, 'LeftValues'], [right, 'RightValues']];
    for (var k = 0; k < lists.length; k++) {
        var values = [];
        for (var n = 0; n < lists[k][0].options.length; n++)
            values.push(lists[k][0].options[n].value);
        var hidden = document.getElementById(id + '_' + lists[k][1]);
        if (hidden)
            hidden.value = values.join(';');
    }
}
