/* Image upload for editors (admin script of the ImageUpload plug-in). An <img data-imageupload> takes a dropped
   file (POST ImageUpload), a dropped web address or data URL (POST ImageUpload/SaveFromInternet), and offers a
   delete button (ImageUpload/Delete). The file name is the last path segment of the image's address, the path
   the part before it, the folder its data-folder. */
(function () {
    function root() { var b = document.querySelector('base'); return b ? b.getAttribute('href').replace(/\/?$/, '/') : '/'; }
    function parts(img) {
        var src = img.getAttribute('src').split('?')[0], i = src.lastIndexOf('/');
        return { path: src.substring(0, i), filename: decodeURIComponent(src.substring(i + 1)), folder: img.getAttribute('data-folder') || '' };
    }
    function post(url, data, done) {
        var xhr = new XMLHttpRequest();
        xhr.open('POST', root() + url);
        xhr.onload = function () { if (xhr.status === 200) done(JSON.parse(xhr.responseText)); };
        xhr.send(data);
    }
    function form(p) { var f = new FormData(); f.append('filename', p.filename); f.append('folder', p.folder); return f; }
    function init(img) {
        img.classList.add('imageupload-target');
        img.addEventListener('dragover', function (e) { e.preventDefault(); });
        img.addEventListener('drop', function (e) {
            e.preventDefault();
            var p = parts(img), f = form(p), dt = e.dataTransfer;
            if (dt.files.length > 0) {
                f.append('file', dt.files[0]); f.append('path', p.path);
                post('ImageUpload', f, function (r) { if (r.Path) img.src = r.Path; else alert(r.ErrorMessage); });
            } else {
                f.append('url', dt.getData('text/uri-list') || dt.getData('text')); f.append('newPrefix', p.path);
                post('ImageUpload/SaveFromInternet', f, function (r) { if (r.Result) img.src = r.Data; });
            }
        });
        var del = document.createElement('button');
        del.type = 'button'; del.className = 'imageupload-delete'; del.textContent = '\u00d7';
        del.addEventListener('click', function () {
            var p = parts(img);
            if (confirm(p.filename)) post('ImageUpload/Delete', form(p), function () { img.src = p.path + '/' + p.filename + '?' + Date.now(); });
        });
        img.parentNode.insertBefore(del, img.nextSibling);
    }
    document.addEventListener('DOMContentLoaded', function () {
        Array.prototype.forEach.call(document.querySelectorAll('img[data-imageupload]'), init);
    });
})();
