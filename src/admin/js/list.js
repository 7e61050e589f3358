/*
 * 后台列表页公用脚本（纯 JS，无第三方库）
 * list.init({ handler, params, actions, links, delRange, pageSize }) on a page holding
 *   <table id="list"> with <th data-field="x"> columns (data-nosort: not sortable; data-sort: the
 *   name sent as sortName), a <tbody>, and <div id="pager">.
 * params: { handlerParam: elementId } - every one is sent (empty when the element is missing), since
 *   the handlers Trim() them; a missing element falls back to the page's query string (?shopId=3).
 * actions: [{ act, text, idName ('id'), fields: ['name' or { name, text, blank }, ...] prompted, with the
 *   row value as default, confirm }] -> POST act=<act>&<idName>=<row id>&<fields>, alert the answer's info, reload.
 * links: [{ text, href }] with {id} replaced by the row id.
 * Inline handlers on <input> elements call window.list: an input's own `list` property hides this one.
 */
var list = (function () {
    var opt = null;
    var pageNumber = 1;
    var sortName = '';
    var sortOrder = '';
    var rows = [];

    function post(url, data, done) {
        var xhr = new XMLHttpRequest();
        xhr.open('POST', url, true);
        xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded; charset=UTF-8');
        xhr.onreadystatechange = function () {
            if (xhr.readyState === 4) {
                done(xhr.status, xhr.responseText);
            }
        };
        var parts = [];
        for (var k in data) {
            parts.push(encodeURIComponent(k) + '=' + encodeURIComponent(data[k] == null ? '' : data[k]));
        }
        xhr.send(parts.join('&'));
    }

    function queryValue(name) {
        var m = new RegExp('[?&]' + name + '=([^&#]*)').exec(location.search);
        return m ? decodeURIComponent(m[1].replace(/\+/g, ' ')) : '';
    }

    function text(v) {
        if (v == null) {
            return '';
        }
        return String(v).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;');
    }

    function columns() {
        return document.querySelectorAll('#list thead th[data-field]');
    }

    function columnTitle(field) {
        var th = document.querySelector('#list thead th[data-field="' + field + '"]');
        return th ? th.textContent.replace(/[▲▼]/g, '') : field;
    }

    // 查询一页数据
    function load() {
        var data = { act: 'getList', pageNumber: pageNumber, pageSize: opt.pageSize, sortName: sortName, sortOrder: sortOrder };
        for (var p in opt.params) {
            var el = document.getElementById(opt.params[p]);
            data[p] = el ? el.value : queryValue(p);
        }
        post(opt.handler, data, function (status, body) {
            var res = null;
            try {
                res = JSON.parse(body);
            } catch (e) {
                res = null;
            }
            // 无权限或出错时处理程序回复 {statusCode, info}，没有 rows
            if (status !== 200 || !res || !res.rows) {
                document.getElementById('pager').innerHTML = '<span class="err">' + text(res && res.info ? res.info : '数据加载失败') + '</span>';
                return;
            }
            rows = res.rows || [];
            draw(res.total);
        });
    }

    function draw(total) {
        var cols = columns();
        var html = '';
        for (var i = 0; i < rows.length; i++) {
            var row = rows[i];
            html += '<tr>';
            if (opt.delRange) {
                html += '<td><input type="checkbox" class="rowCheck" value="' + text(row.id) + '" /></td>';
            }
            for (var c = 0; c < cols.length; c++) {
                html += '<td>' + text(row[cols[c].getAttribute('data-field')]) + '</td>';
            }
            if (opt.actions.length || opt.links.length) {
                html += '<td class="ops">';
                for (var a = 0; a < opt.actions.length; a++) {
                    html += '<button type="button" onclick="list.action(' + a + ',' + i + ')">' + text(opt.actions[a].text) + '</button> ';
                }
                for (var l = 0; l < opt.links.length; l++) {
                    html += '<a href="' + text(opt.links[l].href.replace('{id}', encodeURIComponent(row.id))) + '">' + text(opt.links[l].text) + '</a> ';
                }
                html += '</td>';
            }
            html += '</tr>';
        }
        var span = cols.length + (opt.delRange ? 1 : 0) + (opt.actions.length || opt.links.length ? 1 : 0);
        if (rows.length === 0) {
            html = '<tr><td colspan="' + span + '">没有数据</td></tr>';
        }
        document.querySelector('#list tbody').innerHTML = html;

        var pages = Math.max(1, Math.ceil(total / opt.pageSize));
        var pager = '共 <span id="total">' + total + '</span> 条，第 ' + pageNumber + ' / ' + pages + ' 页 ';
        pager += '<button type="button" onclick="list.go(' + (pageNumber - 1) + ')"' + (pageNumber <= 1 ? ' disabled' : '') + '>上一页</button> ';
        pager += '<button type="button" onclick="list.go(' + (pageNumber + 1) + ')"' + (pageNumber >= pages ? ' disabled' : '') + '>下一页</button>';
        document.getElementById('pager').innerHTML = pager;
    }

    // 点击列头排序
    function sortBy(th) {
        var name = th.getAttribute('data-sort') || th.getAttribute('data-field');
        sortOrder = (sortName === name && sortOrder === 'asc') ? 'desc' : 'asc';
        sortName = name;
        var cols = columns();
        for (var i = 0; i < cols.length; i++) {
            cols[i].textContent = cols[i].textContent.replace(/[▲▼]/g, '');
        }
        th.textContent += sortOrder === 'asc' ? '▲' : '▼';
        pageNumber = 1;
        load();
    }

    // 操作结果：{"statusCode":..,"info":..}，前面可能带有处理程序先写出的文字
    function answer(status, body) {
        var i = body.indexOf('{');
        var info = body;
        if (i >= 0) {
            try {
                info = body.substring(0, i) + JSON.parse(body.substring(i)).info;
            } catch (e) {
                info = body;
            }
        }
        alert(status === 200 ? info : '操作失败（' + status + '）');
        load();
    }

    return {
        init: function (o) {
            opt = o;
            opt.params = opt.params || {};
            opt.actions = opt.actions || [];
            opt.links = opt.links || [];
            opt.pageSize = opt.pageSize || 10;
            var head = document.querySelector('#list thead tr');
            if (opt.delRange) {
                var all = document.createElement('th');
                all.innerHTML = '<input type="checkbox" onclick="window.list.checkAll(this.checked)" />';
                head.insertBefore(all, head.firstChild);
            }
            if (opt.actions.length || opt.links.length) {
                var ops = document.createElement('th');
                ops.textContent = '操作';
                head.appendChild(ops);
            }
            var cols = columns();
            for (var i = 0; i < cols.length; i++) {
                if (!cols[i].hasAttribute('data-nosort')) {
                    cols[i].className += ' sortable';
                    cols[i].onclick = (function (th) { return function () { sortBy(th); }; })(cols[i]);
                }
            }
            load();
        },
        search: function () {
            pageNumber = 1;
            load();
        },
        go: function (n) {
            pageNumber = n;
            load();
        },
        checkAll: function (on) {
            var boxes = document.querySelectorAll('#list .rowCheck');
            for (var i = 0; i < boxes.length; i++) {
                boxes[i].checked = on;
            }
        },
        // 行操作：act=<act>&id=<行id> 以及要填写的字段
        action: function (a, i) {
            var act = opt.actions[a];
            var row = rows[i];
            var data = { act: act.act };
            data[act.idName || 'id'] = row.id;
            var fields = act.fields || [];
            for (var f = 0; f < fields.length; f++) {
                // 字段：'name' 或 { name, text, blank }（blank：不带出原值，留空表示不改）
                var fd = typeof fields[f] === 'string' ? { name: fields[f] } : fields[f];
                var v = prompt(fd.text || columnTitle(fd.name), fd.blank || row[fd.name] == null ? '' : row[fd.name]);
                if (v === null) {
                    return;
                }
                data[fd.name] = v;
            }
            if (act.confirm && !confirm(act.confirm)) {
                return;
            }
            post(opt.handler, data, answer);
        },
        // 批量删除：act=delRange&data=1,2,3
        delRange: function () {
            var boxes = document.querySelectorAll('#list .rowCheck');
            var ids = [];
            for (var i = 0; i < boxes.length; i++) {
                if (boxes[i].checked) {
                    ids.push(boxes[i].value);
                }
            }
            if (ids.length === 0) {
                alert('请选择要删除的记录');
                return;
            }
            if (!confirm('确定删除选中的 ' + ids.length + ' 条记录？')) {
                return;
            }
            post(opt.handler, { act: 'delRange', data: ids.join(',') }, answer);
        },
        // 退出：admin.ashx act=loginOut，然后回到登录页
        logout: function (handler, loginPage) {
            post(handler, { act: 'loginOut' }, function () {
                location.href = loginPage;
            });
        },
        // 上传：upload.ashx act=<act>&dic=<dic>，把 /upload/<dic>/<文件名> 写入隐藏域（multiple 时以逗号追加）
        upload: function (input, handler, act, dic, hiddenId, multiple) {
            if (!input.files || input.files.length === 0) {
                return;
            }
            var fd = new FormData();
            fd.append('file', input.files[0]);
            var xhr = new XMLHttpRequest();
            xhr.open('POST', handler + '?act=' + encodeURIComponent(act) + '&dic=' + encodeURIComponent(dic), true);
            xhr.onreadystatechange = function () {
                if (xhr.readyState !== 4) {
                    return;
                }
                var res = null;
                try {
                    res = JSON.parse(xhr.responseText);
                } catch (e) {
                    res = null;
                }
                if (!res || res.result !== 'success') {
                    alert('上传失败');
                    return;
                }
                var hidden = document.getElementById(hiddenId);
                var path = '/upload/' + dic + '/' + res.id;
                hidden.value = multiple && hidden.value ? hidden.value + ',' + path : path;
                var show = document.getElementById(hiddenId + 'Show');
                if (show) {
                    show.textContent = hidden.value;
                }
                input.value = '';
            };
            xhr.send(fd);
        }
    };
})();
