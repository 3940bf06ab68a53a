// The facade a script runs behind: `pm` (and `renromex`, the same object), `console`, `require`, `btoa`, `atob`
// and `crypto`, over the natives ScriptExecution hands the engine (each under its `__renromex_` name) and the
// engine's own `__renromex_module(name)`, which answers the exports of one of ScriptModules.Available.
// A refused change throws an Error carrying `renromexRefusal` (a ScriptChangeRefusal name) and `renromexSubject`;
// a refused feature throws one carrying `renromexUnsupported` (a name of ScriptPrelude.Unsupported).
(function (global) {
    'use strict';

    var natives = {};
    ['get', 'set', 'unset', 'request_field', 'request_set', 'header', 'headers', 'header_change', 'response_field',
        'test', 'log', 'info', 'iteration_data', 'iteration_object', 'hmac', 'sha256', 'btoa', 'atob', 'visualizer',
        'sent', 'sent_header', 'sent_headers', 'send', 'run', 'module'].forEach(function (name) {
        natives[name] = global['__renromex_' + name];
    });

    // The modules of ScriptModules.Available; atob and btoa are answered here, the others by the engine.
    var modules = ['lodash', 'moment', 'crypto-js', 'chai', 'uuid', 'tv4', 'ajv', 'xml2js', 'cheerio', 'csv-parse/lib/sync'];

    var absent = function (value) { return value === null || value === undefined; };
    var text = function (value) { return absent(value) ? undefined : value; };

    function refused(refusal, subject, message) {
        var error = new Error(message || (absent(subject) || subject === '' ? refusal : refusal + ': ' + subject));
        error.renromexRefusal = refusal;
        if (!absent(subject)) error.renromexSubject = String(subject);
        return error;
    }

    // Throws when a native answered a refusal's name rather than null.
    function unless(refusal, subject) {
        if (!absent(refusal)) throw refused(refusal, subject);
    }

    function guard(feature) {
        var error = new Error(feature + ' is not supported');
        error.renromexUnsupported = feature;
        throw error;
    }

    function assertion(message) {
        var error = new Error(message);
        error.name = 'AssertionError';
        return error;
    }

    // JSON text of any value: a repeated reference is written as "[Circular]", and what JSON has no text for as null.
    function written(value, space) {
        var stack = [];
        var json = JSON.stringify(value, function (key, item) {
            if (typeof item === 'object' && item !== null) {
                while (stack.length > 0 && stack[stack.length - 1] !== this) stack.pop();
                if (stack.indexOf(item) >= 0) return '[Circular]';
                stack.push(item);
            }
            return item;
        }, space);
        return json === undefined ? 'null' : json;
    }

    // The UTF-8 bytes of a text, or of a value's JSON text.
    function measured(value) {
        var json = typeof value === 'string' ? value : written(value);
        var bytes = 0;
        for (var index = 0; index < json.length; index++) {
            var code = json.charCodeAt(index);
            if (code < 0x80) bytes += 1;
            else if (code < 0x800) bytes += 2;
            else if (code >= 0xD800 && code < 0xDC00 && index + 1 < json.length && (json.charCodeAt(index + 1) & 0xFC00) === 0xDC00) { bytes += 4; index++; }
            else bytes += 3;
        }
        return bytes;
    }

    function shown(value) {
        if (typeof value === 'string') return value;
        if (value === undefined) return 'undefined';
        if (typeof value === 'function') return '[Function' + (value.name ? ': ' + value.name : ' (anonymous)') + ']';
        if (typeof value === 'symbol') return value.toString();
        if (value instanceof Error) return value.name + ': ' + value.message;
        if (typeof value === 'object' && value !== null) {
            try { return written(value); } catch (ignored) { return Object.prototype.toString.call(value); }
        }
        return String(value);
    }

    // What a thrown value says, in the pieces ScriptProblems.Of takes.
    function described(error) {
        var said = function (name) {
            try {
                var value = error !== null && (typeof error === 'object' || typeof error === 'function') ? error[name] : undefined;
                return typeof value === 'string' && value.length > 0 ? value : null;
            } catch (ignored) { return null; }
        };
        var message = said('message');
        var name = said('name');
        if (message === null && !(error instanceof Error)) message = shown(error);
        else if (name !== null && name !== 'Error') message = name + ': ' + (message || '');
        // The line is the script's own frame nearest the throw, where the error was made inside the prelude or a module.
        var frame = /(?:^|[\s(])script:(\d+):\d+/m.exec(said('stack') || '');
        return {
            message: message || '', feature: said('renromexUnsupported'), refusal: said('renromexRefusal'), subject: said('renromexSubject'),
            line: frame ? Number(frame[1]) : null
        };
    }

    // The first failure thrown where the script could not catch it (a callback run after the script returned).
    var uncaught = null;

    // Asked of a thrown value, what it says as JSON; asked of nothing, the first uncaught failure as JSON, or null.
    function uncaughtHelper(error) {
        if (arguments.length === 0) return uncaught === null ? null : JSON.stringify(uncaught);
        return JSON.stringify(described(error));
    }

    function later(run) {
        return function () {
            try { return run.apply(this, arguments); } catch (error) { if (uncaught === null) uncaught = described(error); }
        };
    }

    function stored(value) {
        if (typeof value === 'string') return value;
        if (value === undefined) return '';
        return typeof value === 'object' && value !== null ? written(value) : String(value);
    }

    function replaced(template, read) {
        if (typeof template !== 'string') return template;
        return template.replace(/\{\{([^{}]+)\}\}/g, function (found, name) {
            var value = read(name.trim());
            return absent(value) ? found : value;
        });
    }

    function scope(name, unsettable) {
        var variables = {
            get: function (key) { return text(natives.get(name, String(key))); },
            set: function (key, value) { natives.set(name, String(key), stored(value)); },
            has: function (key) { return !absent(natives.get(name, String(key))); },
            replaceIn: function (template) { return replaced(template, variables.get); }
        };
        if (unsettable) variables.unset = function (key) { natives.unset(name, String(key)); };
        return variables;
    }

    // One header as a name and a value, from (name, value), ({ key, value }) or ('Name: value').
    function header(name, value) {
        if (name !== null && typeof name === 'object') return [String(name.key !== undefined ? name.key : name.name), stored(name.value)];
        if (arguments.length < 2 && typeof name === 'string' && name.indexOf(':') > 0) {
            return [name.slice(0, name.indexOf(':')).trim(), name.slice(name.indexOf(':') + 1).trim()];
        }
        return [String(name), stored(value)];
    }

    function headerList(pairs, one, change) {
        var all = function () { return JSON.parse(pairs()).map(function (pair) { return { key: pair[0], value: pair[1] }; }); };
        var headers = {
            get: function (name) { return text(one(String(name))); },
            has: function (name, value) {
                var found = one(String(name));
                return !absent(found) && (arguments.length < 2 || found === String(value));
            },
            all: all,
            count: function () { return all().length; },
            each: function (visit) { all().forEach(visit); },
            toObject: function () {
                var object = {};
                all().forEach(function (each) { object[each.key.toLowerCase()] = each.value; });
                return object;
            },
            toJSON: function () { return all(); }
        };
        if (change) {
            headers.add = function () { var pair = header.apply(null, arguments); unless(change('add', pair[0], pair[1]), pair[0]); };
            headers.upsert = function () { var pair = header.apply(null, arguments); unless(change('upsert', pair[0], pair[1]), pair[0]); };
            headers.remove = function (name) {
                var key = name !== null && typeof name === 'object' ? name.key : name;
                unless(change('remove', String(key), ''), String(key));
            };
        }
        return headers;
    }

    function pathOf(value, path) {
        return String(path).replace(/\[(\w+)\]/g, '.$1').split('.').filter(Boolean).reduce(function (at, step) {
            return at !== null && typeof at === 'object' && Object.prototype.hasOwnProperty.call(at, step) ? at[step] : undefined;
        }, value);
    }

    function same(one, other) {
        return written(one) === written(other);
    }

    // The chai-style assertions of `response.to`: `not` turns the chain, the words between read through.
    function assertions(response, negated) {
        var chain = {};
        var check = function (holds, message, negatedMessage) {
            if (holds === negated) throw assertion(negated ? negatedMessage : message);
            return chain;
        };
        var words = ['to', 'be', 'have', 'a', 'an', 'is', 'that', 'which', 'and', 'has', 'with', 'been', 'of'];
        words.forEach(function (word) { Object.defineProperty(chain, word, { get: function () { return chain; } }); });
        Object.defineProperty(chain, 'not', { get: function () { return assertions(response, !negated); } });
        var classes = {
            info: [100, 199], success: [200, 299], redirection: [300, 399], clientError: [400, 499], serverError: [500, 599],
            error: [400, 599], ok: [200, 200], accepted: [202, 202], badRequest: [400, 400], unauthorized: [401, 401],
            forbidden: [403, 403], notFound: [404, 404], rateLimited: [429, 429]
        };
        Object.keys(classes).forEach(function (name) {
            Object.defineProperty(chain, name, {
                get: function () {
                    var code = response.code;
                    return check(code >= classes[name][0] && code <= classes[name][1],
                        'expected response code to be ' + name + ' (' + classes[name].join('-') + ') but found ' + code,
                        'expected response code to not be ' + name + ' (' + classes[name].join('-') + ') but found ' + code);
                }
            });
        });
        Object.defineProperty(chain, 'json', {
            get: function () {
                var parsed = true;
                try { response.json(); } catch (ignored) { parsed = false; }
                return check(parsed, 'expected response body to be a valid json', 'expected response body to not be a valid json');
            }
        });
        Object.defineProperty(chain, 'withBody', {
            get: function () {
                return check(response.text().length > 0, 'expected response to have content in body', 'expected response to not have content in body');
            }
        });
        chain.status = function (expected) {
            if (typeof expected === 'number') {
                return check(response.code === expected,
                    'expected response to have status code ' + expected + ' but got ' + response.code,
                    'expected response to not have status code ' + expected);
            }
            return check(response.status === String(expected),
                "expected response to have status reason '" + expected + "' but got '" + response.status + "'",
                "expected response to not have status reason '" + expected + "'");
        };
        chain.header = function (name, value) {
            var found = response.headers.get(name);
            if (arguments.length < 2) {
                return check(found !== undefined, "expected response to have header with key '" + name + "'",
                    "expected response to not have header with key '" + name + "'");
            }
            return check(found === String(value), "expected '" + name + "' response header to be '" + value + "' but got '" + found + "'",
                "expected '" + name + "' response header to not be '" + value + "'");
        };
        chain.body = function (expected) {
            var body = response.text();
            if (arguments.length === 0) return chain.withBody;
            if (expected instanceof RegExp) {
                return check(expected.test(body), 'expected response body text to match ' + expected,
                    'expected response body text to not match ' + expected);
            }
            if (typeof expected === 'string') {
                return check(body === expected, "expected response body to equal '" + expected + "' but got '" + body + "'",
                    "expected response body to not equal '" + expected + "'");
            }
            var parsed;
            try { parsed = response.json(); } catch (ignored) { parsed = undefined; }
            return check(same(parsed, expected), 'expected response body json to equal ' + written(expected),
                'expected response body json to not equal ' + written(expected));
        };
        chain.jsonBody = function (path, value) {
            var parsed;
            var valid = true;
            try { parsed = response.json(); } catch (ignored) { valid = false; }
            if (arguments.length === 0 || !valid) {
                return check(valid, 'expected response body to be a valid json', 'expected response body to not be a valid json');
            }
            if (typeof path !== 'string') {
                return check(same(parsed, path), 'expected response body json to equal ' + written(path),
                    'expected response body json to not equal ' + written(path));
            }
            var found = pathOf(parsed, path);
            if (arguments.length < 2) {
                return check(found !== undefined, "expected response body json to have path '" + path + "'",
                    "expected response body json to not have path '" + path + "'");
            }
            return check(same(found, value), "expected response body json at '" + path + "' to contain " + written(value) + ' but got ' + written(found),
                "expected response body json at '" + path + "' to not contain " + written(value));
        };
        return chain;
    }

    var responses = typeof Symbol === 'function' ? Symbol('response') : '__renromex_response';

    function responseOf(field, one, pairs) {
        var response = {
            get code() { return Number(field('code')); },
            get status() { return field('status') || ''; },
            get responseTime() { return Number(field('responseTime')); },
            headers: headerList(pairs, one, null),
            text: function () { return field('text') || ''; },
            json: function () { return JSON.parse(response.text().replace(/^\uFEFF/, '')); },
            reason: function () { return response.status; },
            get to() { return assertions(response, false); }
        };
        response[responses] = true;
        return response;
    }

    function urlOf(raw, change) {
        var parts = /^(?:([A-Za-z][A-Za-z0-9+.-]*):\/\/)?([^/?#]*)([^?#]*)(?:\?([^#]*))?(#[\s\S]*)?$/.exec(raw);
        var authority = (parts[2] || '').replace(/^[^@]*@/, '');
        var port = /:(\d*)$/.exec(authority);
        var host = port ? authority.slice(0, port.index) : authority;
        var query = parts[4] === undefined ? [] : parts[4].split('&').filter(Boolean).map(function (pair) {
            var at = pair.indexOf('=');
            return at < 0 ? { key: pair, value: null } : { key: pair.slice(0, at), value: pair.slice(at + 1) };
        });
        var queryString = function (pairs) {
            return pairs.map(function (pair) { return pair.value === null ? pair.key : pair.key + '=' + pair.value; }).join('&');
        };
        var rebuilt = function (pairs) {
            var head = raw.replace(/[?#][\s\S]*$/, '');
            change(head + (pairs.length > 0 ? '?' + queryString(pairs) : '') + (parts[5] || ''));
        };
        var url = {
            protocol: parts[1] || undefined,
            host: host === '' ? [] : host.split('.'),
            port: port ? port[1] : undefined,
            path: (parts[3] || '').split('/').filter(Boolean),
            hash: parts[5] ? parts[5].slice(1) : undefined,
            query: {
                get: function (key) { var found = query.filter(function (pair) { return pair.key === key; }).pop(); return found ? found.value : undefined; },
                has: function (key) { return query.some(function (pair) { return pair.key === key; }); },
                all: function () { return query.slice(); },
                toObject: function () { var object = {}; query.forEach(function (pair) { object[pair.key] = pair.value; }); return object; },
                add: function (pair) {
                    rebuilt(query.concat(typeof pair === 'string' ? urlOf('?' + pair, null).query.all() : [{ key: String(pair.key), value: absent(pair.value) ? null : String(pair.value) }]));
                },
                upsert: function (pair) {
                    var rest = query.filter(function (each) { return each.key !== String(pair.key); });
                    rebuilt(rest.concat([{ key: String(pair.key), value: absent(pair.value) ? null : String(pair.value) }]));
                },
                remove: function (key) {
                    var name = key !== null && typeof key === 'object' ? key.key : key;
                    rebuilt(query.filter(function (each) { return each.key !== name; }));
                }
            },
            getHost: function () { return host; },
            getRemote: function () { return authority; },
            getPath: function () { return parts[3] || '/'; },
            getQueryString: function () { return queryString(query); },
            getPathWithQuery: function () { return (parts[3] || '/') + (query.length > 0 ? '?' + queryString(query) : ''); },
            update: function (value) { change(String(value)); },
            toString: function () { return raw; },
            toJSON: function () { return raw; }
        };
        return url;
    }

    function bodyText(value) {
        if (value !== null && typeof value === 'object' && 'raw' in value) value = value.raw;
        return typeof value === 'string' ? value : stored(value);
    }

    var field = function (name) { return natives.request_field(name); };
    var change = function (name) {
        return function (value) { unless(natives.request_set(name, String(value)), 'request.' + name); };
    };
    var requestHeaders = headerList(
        function () { return natives.headers('request'); },
        function (name) { return natives.header('request', name); },
        function (kind, name, value) { return natives.header_change(kind, name, value); });
    var request = { headers: requestHeaders };
    Object.defineProperties(request, {
        method: { enumerable: true, get: function () { return text(field('method')); }, set: change('method') },
        url: {
            enumerable: true,
            get: function () { var raw = field('url'); return absent(raw) ? undefined : urlOf(raw, change('url')); },
            set: function (value) { change('url')(typeof value === 'object' && value !== null && 'raw' in value ? value.raw : value); }
        },
        body: {
            enumerable: true,
            get: function () {
                var raw = field('body');
                if (absent(raw)) return undefined;
                var body = {
                    mode: 'raw',
                    update: function (value) { change('body')(bodyText(value)); },
                    toString: function () { return field('body'); },
                    toJSON: function () { return { mode: 'raw', raw: field('body') }; }
                };
                Object.defineProperty(body, 'raw', { enumerable: true, get: function () { return field('body'); }, set: function (value) { change('body')(bodyText(value)); } });
                return body;
            },
            set: function (value) { change('body')(bodyText(value)); }
        },
        bodyFile: { enumerable: true, get: function () { return text(field('bodyFile')); } }
    });
    request.addHeader = function () { requestHeaders.add.apply(null, arguments); };
    request.upsertHeader = function () { requestHeaders.upsert.apply(null, arguments); };
    request.removeHeader = function (name) { requestHeaders.remove(name); };

    var received;
    function response() {
        if (received === undefined) {
            received = absent(natives.response_field('code')) ? null : responseOf(
                function (name) { return natives.response_field(name); },
                function (name) { return natives.header('response', name); },
                function () { return natives.headers('response'); });
        }
        return received === null ? undefined : received;
    }

    // The request a script sends, in the shape ScriptSending reads: method, url, header pairs, body mode/raw/pairs.
    function outgoing(asked) {
        if (typeof asked === 'string' || (asked !== null && typeof asked === 'object' && typeof asked.getHost === 'function')) asked = { url: String(asked) };
        if (asked === null || typeof asked !== 'object') asked = { url: String(asked) };
        var pairs = function (rows) {
            if (absent(rows)) return [];
            if (typeof rows === 'string') return rows.split(/\r?\n/).filter(function (line) { return line.indexOf(':') > 0; }).map(function (line) { return header(line); });
            if (typeof rows.all === 'function') rows = rows.all();
            if (!Array.isArray(rows)) return Object.keys(rows).map(function (name) { return [name, stored(rows[name])]; });
            return rows.filter(function (row) { return row && !row.disabled && row.type !== 'file'; })
                .map(function (row) { return Array.isArray(row) ? [String(row[0]), stored(row[1])] : [String(row.key), stored(row.value)]; });
        };
        var url = asked.url;
        var out = {
            method: String(asked.method || 'GET'),
            url: absent(url) ? '' : typeof url === 'object' && 'raw' in url ? String(url.raw) : String(url),
            header: pairs(asked.header || asked.headers)
        };
        var body = asked.body;
        if (typeof body === 'string') out.body = { mode: 'raw', raw: body, pairs: [] };
        else if (body && (body.mode === 'urlencoded' || body.mode === 'formdata')) out.body = { mode: body.mode, raw: '', pairs: pairs(body[body.mode]) };
        else if (body && !absent(body.raw)) out.body = { mode: 'raw', raw: bodyText(body.raw), pairs: [] };
        return JSON.stringify(out);
    }

    // How one send came out, by the id the awaited native answered: its refusal as an error, or its response.
    function sent(id) {
        var refusal = natives.sent(id, 'refusal');
        if (!absent(refusal)) return { error: refused(refusal, natives.sent(id, 'subject'), natives.sent(id, 'message')) };
        return {
            error: null,
            response: responseOf(
                function (name) { return natives.sent(id, name); },
                function (name) { return natives.sent_header(id, name); },
                function () { return natives.sent_headers(id); })
        };
    }

    function settled(outcome) {
        if (outcome.error) throw outcome.error;
        return outcome.response;
    }

    function sendRequest(asked, callback) {
        var outcome = natives.send(outgoing(asked)).then(sent);
        if (typeof callback !== 'function') return outcome.then(settled);
        outcome.then(later(function (done) { callback(done.error, done.error ? null : done.response); }), later(function (error) { callback(error, null); }));
        return undefined;
    }

    function test(name, run) {
        name = absent(name) ? '' : String(name);
        var recorded = false;
        var record = function (passed, error) {
            if (recorded) return;
            recorded = true;
            if (passed) { natives.test(name, true, '', null, null, null); return; }
            var said = described(error);
            natives.test(name, false, said.message, said.feature, said.refusal, said.subject);
        };
        if (typeof run !== 'function') return pm;
        try {
            if (run.length > 0) {
                run(function (error) { if (absent(error)) record(true); else record(false, error); });
            } else {
                var result = run();
                if (result !== null && typeof result === 'object' && typeof result.then === 'function') {
                    result.then(function () { record(true); }, function (error) { record(false, error); });
                } else {
                    record(true);
                }
            }
        } catch (error) {
            record(false, error);
        }
        return pm;
    }

    var chai;
    function expect(value, message) {
        if (value !== null && typeof value === 'object' && value[responses] === true) return assertions(value, false);
        return (chai || (chai = natives.module('chai'))).expect(value, message);
    }
    expect.fail = function () {
        var chaiExpect = (chai || (chai = natives.module('chai'))).expect;
        return chaiExpect.fail.apply(chaiExpect, arguments);
    };

    function btoa(value) {
        var encoded = natives.btoa(String(value));
        if (absent(encoded)) throw refused('NotLatin1', 'btoa', 'The string to be encoded contains characters outside of the Latin1 range.');
        return encoded;
    }

    function atob(value) {
        var decoded = natives.atob(String(value));
        if (absent(decoded)) throw refused('NotBase64', 'atob', 'The string to be decoded is not correctly encoded.');
        return decoded;
    }

    function require(name) {
        if (name === 'atob') return atob;
        if (name === 'btoa') return btoa;
        var exports = modules.indexOf(name) >= 0 ? natives.module(name) : undefined;
        if (exports === undefined) throw refused('ModuleNotAvailable', String(name), "Cannot find module '" + String(name) + "'");
        return exports;
    }

    function log(level) {
        return function () {
            natives.log(level, Array.prototype.map.call(arguments, shown).join(' '));
        };
    }

    var info = {};
    Object.defineProperties(info, {
        eventName: { enumerable: true, get: function () { return response() ? 'test' : 'prerequest'; } },
        iteration: { enumerable: true, get: function () { return Number(natives.info('iteration')); } },
        iterationCount: { enumerable: true, get: function () { return Number(natives.info('iterationCount')); } },
        requestName: { enumerable: true, get: function () { return text(natives.info('requestName')); } }
    });

    var pm = {
        variables: scope('variables', false),
        environment: scope('environment', true),
        collectionVariables: scope('collectionVariables', true),
        globals: scope('globals', true),
        iterationData: {
            get: function (name) { var json = natives.iteration_data(String(name)); return absent(json) ? undefined : JSON.parse(json); },
            has: function (name) { return !absent(natives.iteration_data(String(name))); },
            toObject: function () { return JSON.parse(natives.iteration_object()); },
            toJSON: function () { return JSON.parse(natives.iteration_object()); }
        },
        request: request,
        info: info,
        test: test,
        expect: expect,
        sendRequest: sendRequest,
        send: sendRequest,
        execution: {
            runRequest: function (path) { return natives.run(String(path)).then(sent).then(settled); }
        },
        visualizer: {
            set: function (template, data) {
                var shape = String(template);
                var json = data === undefined ? '{}' : written(data);
                if (response() && measured(shape) + measured(json) > 5242880) throw refused('VisualizationTooLarge', 'pm.visualizer.set');
                unless(natives.visualizer('set', shape, json), 'pm.visualizer.set');
            },
            clear: function () { unless(natives.visualizer('clear', '', ''), 'pm.visualizer.clear'); }
        }
    };
    Object.defineProperty(pm, 'response', { enumerable: true, get: response });
    ['cookies', 'vault', 'require'].forEach(function (name) {
        Object.defineProperty(pm, name, { get: function () { return guard('pm.' + name); } });
    });

    var fixed = function (name, value) {
        Object.defineProperty(global, name, { value: value, writable: false, enumerable: false, configurable: false });
    };
    fixed('__renromex_guard', guard);
    fixed('__renromex_json_measure', measured);
    fixed('__renromex_json_write', written);
    fixed('__renromex_uncaught', uncaughtHelper);

    var open = function (name, value) {
        Object.defineProperty(global, name, { value: value, writable: true, enumerable: false, configurable: true });
    };
    open('pm', pm);
    open('renromex', pm);
    open('require', require);
    open('btoa', btoa);
    open('atob', atob);
    open('crypto', {
        hmacSha256: function (key, value) { return natives.hmac(String(key), String(value)); },
        sha256: function (value) { return natives.sha256(String(value)); }
    });
    open('console', { log: log('log'), info: log('info'), warn: log('warn'), error: log('error'), debug: log('log') });
})(globalThis);
