/* Unit Support plug-in: adds an article to the purchase cart in the chosen sales unit, or restores a purchase
   cart from an order, through the plug-in's page UnitSupport; the cart it answers with replaces #shoppingcart. */
var UnitSupport = (function () {
    function call(query) {
        var xhr = new XMLHttpRequest();
        xhr.open('GET', 'UnitSupport?' + query);
        xhr.onload = function () {
            var cart = document.getElementById('shoppingcart');
            if (xhr.status === 200 && cart) cart.innerHTML = xhr.responseText;
        };
        xhr.send();
    }
    function add(artno, amount, unit) {
        call('artno=' + encodeURIComponent(artno) + '&amount=' + encodeURIComponent(amount || 1) +
             (unit ? '&unit=' + encodeURIComponent(unit) : ''));
    }
    function restore(id) {
        call('action=restore' + (id ? '&id=' + encodeURIComponent(id) : ''));
    }
    // A button with class unitsupport-add and data-artno takes the unit and amount from its form.
    document.addEventListener('click', function (e) {
        var button = e.target.closest ? e.target.closest('.unitsupport-add') : null;
        if (!button) return;
        e.preventDefault();
        var scope = button.form || button.parentNode;
        var unit = scope.querySelector('select.unit-selection');
        var amount = scope.querySelector('input[name=amount]');
        add(button.getAttribute('data-artno'), amount ? amount.value : 1, unit ? unit.value : '');
    });
    return { add: add, restore: restore };
})();
