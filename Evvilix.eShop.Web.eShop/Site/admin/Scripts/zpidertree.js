// The admin's tree view (product groups, show window, module tree editor): var zm = new EvvilixTree('zm');
// zm.add(id, parentId, name, url, title); document.write(zm); zm.openTo(id). Nodes are nested lists; a node
// with children opens and closes on a click of its +/- sign.
function EvvilixTree(name) {
    this.name = name;
    this.nodes = [];
}
EvvilixTree.prototype.add = function (id, pid, name, url, title) {
    this.nodes.push({ id: id, pid: pid, name: name, url: url, title: title || name });
};
EvvilixTree.prototype.children = function (pid) {
    var list = [];
    for (var i = 0; i < this.nodes.length; i++)
        if (this.nodes[i].pid === pid && this.nodes[i].id !== pid)
            list.push(this.nodes[i]);
    return list;
};
EvvilixTree.prototype.html = function (pid) {
    var kids = this.children(pid), html = '';
    for (var i = 0; i < kids.length; i++) {
        var node = kids[i], sub = this.children(node.id).length > 0;
        if (node.name === '' && node.pid === -1) {
            html += this.html(node.id);
            continue;
        }
        html += '<li id="' + this.name + '_n' + node.id + '" class="' + (sub ? 'TreeFolder' : 'TreeItem') + '">';
        if (sub)
            html += '<a class="TreeToggle" href="javascript:' + this.name + '.toggle(' + node.id + ');">+</a> ';
        html += node.url ? '<a class="TreeNode" href="' + String(node.url).replace(/"/g, '&quot;') + '" title="' + node.title + '">' + node.name + '</a>'
                         : '<span class="TreeNode">' + node.name + '</span>';
        if (sub)
            html += '<ul id="' + this.name + '_c' + node.id + '" style="display:none">' + this.html(node.id) + '</ul>';
        html += '</li>';
    }
    return html;
};
EvvilixTree.prototype.toString = function () {
    return '<ul class="EvvilixTree" id="' + this.name + '_tree">' + this.html(-1) + '</ul>';
};
EvvilixTree.prototype.toggle = function (id, open) {
    var list = document.getElementById(this.name + '_c' + id);
    if (list)
        list.style.display = (open === true || (open === undefined && list.style.display === 'none')) ? '' : 'none';
};
EvvilixTree.prototype.openTo = function (id) {
    for (var i = 0; i < this.nodes.length; i++) {
        if (this.nodes[i].id === id) {
            this.toggle(id, true);
            if (this.nodes[i].pid >= 0)
                this.openTo(this.nodes[i].pid);
            return;
        }
    }
};
