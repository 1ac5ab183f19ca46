# Builds the program and its tests, and the stand-ins of stubs/ into both output folders.
# `make test` runs the tests under Xvfb.
OUT = src/bin/Debug/net48
TEST_OUT = tests/bin/Debug/net48
XUNIT = $(HOME)/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe

all:
	dotnet build tests
	for out in $(OUT) $(TEST_OUT); do \
		gcc -Wall -shared -fPIC -o $$out/libuser32.so stubs/user32.c -lX11 && \
		gcc -Wall -o $$out/Skype stubs/Skype.c -lX11 || exit 1; \
	done

# The tests write to a registry of their own (Mono keeps it under HOME and MONO_REGISTRY_PATH).
# Xvfb runs with -noreset: else it resets when its last client leaves, and drops a connection
# that comes during the reset, as Windows Forms' comes right after libgdiplus' first one closes.
test: all
	registry=$$(mktemp -d) && HOME=$$registry MONO_REGISTRY_PATH=$$registry \
		xvfb-run -a -s '-screen 0 1280x1024x24 -noreset' mono $(XUNIT) $(TEST_OUT)/SkypeSedator.Tests.dll -noshadow

.PHONY: all test
